/*
 * Treats a user as new when their Windows file-time creation stamp is younger than the configured
 * hours, defaulting to 24.
 */
using System;

namespace DirectorySync;

public class UserPolicy
{
    int? maxRetryHours;

    public int? PasswordAgentNewUserMaxRetryHours { get => maxRetryHours; set => maxRetryHours = value; }

    public bool IsNewUser(long createdFileTime)
    {
        return (DateTimeOffset.Now - DateTimeOffset.FromFileTime(createdFileTime)).TotalHours < PasswordAgentNewUserMaxRetryHours.GetValueOrDefault(24);
    }
}
