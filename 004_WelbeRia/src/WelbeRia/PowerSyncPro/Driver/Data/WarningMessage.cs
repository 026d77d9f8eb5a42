/*
 * Immutable warning with a description and detail, optionally carrying the exception it came from.
 */
using System;

namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class WarningMessage
    {
        public string Description { get; }

        public string Detail { get; }

        public Exception? Exception { get; }

        public WarningMessage(string description, string detail)
        {
            Description = description;
            Detail = detail;
        }
        /// <summary>
        /// Detail is read from exception.Message, so a null exception throws here; the other
        /// constructor leaves Exception null.
        /// </summary>
        public WarningMessage(string description, Exception exception)
        {
            Description = description;
            Detail = exception.Message;
            Exception = exception;
        }
    }
}
