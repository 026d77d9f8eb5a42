/*
 * Decides whether a Windows file-time timestamp is still inside the retry window, which is
 * PasswordAgentNewUserMaxRetryHours or 24 hours when that is unset.
 */
using System;

namespace WelbeRia.PowerSyncPro;
public class AgentConfig
{
    private const int DefaultValue = 24;
    public int? PasswordAgentNewUserMaxRetryHours { get; set; }

    public bool IsWithinRetryTime(long fileTimeUtc)
    {
        return (DateTimeOffset.Now - DateTimeOffset.FromFileTime(fileTimeUtc)).TotalHours < (PasswordAgentNewUserMaxRetryHours ?? DefaultValue);
    }
}
