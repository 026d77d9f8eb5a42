namespace Migration
{
    public abstract partial class MigrationPhase
    {
        /// <summary>
        /// True when the server sent a file that differs from the one this phase holds. A file comes
        /// with its signature (the encrypted hash); one without it is not taken.
        /// </summary>
        protected bool HasPackageChanged(byte[] current, byte[] incoming, object signature, string name, ILoggingContext logger)
        {
            if (incoming == null || incoming.Length == 0 || ByteArrayComparer.AreEqual(current, incoming))
            {
                return false;
            }

            if (signature == null)
            {
                logger?.LogWarning("{0} has no signature and is ignored", name);
                return false;
            }

            logger?.ReportInfo("{0} has changed", name);
            return true;
        }
    }
}
