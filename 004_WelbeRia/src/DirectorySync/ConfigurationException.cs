/*
 * Exception type that passes only a caller-supplied message to its base.
 */
using System;

namespace DirectorySync
{
    public class ConfigurationException : Exception
    {
        public ConfigurationException(string message) : base(message)
        {
        }
    }
}
