/*
 * An exception type whose only constructor takes a message.
 */
using System;

namespace WelbeRia.PowerSyncPro;
public class RemoteAgentException : Exception
{
    public RemoteAgentException(string message)
        : base(message)
    {
    }
}
