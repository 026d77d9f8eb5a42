using System;

namespace WelbeRia.PowerSyncPro
{
    /// <summary>
    /// Interface defining the logging functionality required by the sync process.
    /// </summary>
    public interface IDataMigrationLogger
    {
        /// <summary>
        /// Logs warning information
        /// </summary>
        void LogWarning(string message);

        /// <summary>
        /// Logs error information with optional exception
        /// </summary>
        void LogError(string message, Exception exception = null);

        /// <summary>
        /// Logs general information
        /// </summary>
        void LogInformation(string message);

        /// <summary>
        /// Logs detailed execution information
        /// </summary>
        void LogDebug(string message, Exception exception = null);
    }
}
