/*
 * Exception that carries a ConnectionState reason alongside its message, set at construction and
 * exposed read-only through Reason.
 */
using System;

namespace ServiceDiscovery
{
    public class RegistryException : Exception
    {
        private readonly ConnectionState reason;

        public RegistryException(string message, ConnectionState reason)
            : base(message)
        {
            this.reason = reason;
        }

        public ConnectionState Reason
        {
            get
            {
                return reason;
            }
        }
    }
}
