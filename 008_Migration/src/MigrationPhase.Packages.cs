using WelbeRia.PowerSyncPro;

namespace Migration
{
    public abstract partial class MigrationPhase
    {
        /// <summary>
        /// True when the server sent a file that differs from the one this phase holds. The file comes
        /// with its hash (SHA-256 of the bytes as sent); a file without it, or that does not match it,
        /// is not taken.
        /// </summary>
        protected bool HasPackageChanged(byte[] current, byte[] incoming, byte[] hash, string name, ILoggingContext logger)
        {
            if (incoming == null || incoming.Length == 0 || ByteArrayComparer.AreEqual(current, incoming))
            {
                return false;
            }

            if (hash == null || !ByteArrayComparer.AreEqual(PowerSyncProHashFunctions.HashMigrationAgentFile(incoming), hash))
            {
                logger?.LogWarning("{0} does not match its hash and is ignored", name);
                return false;
            }

            logger?.ReportInfo("{0} has changed", name);
            return true;
        }
    }
}
