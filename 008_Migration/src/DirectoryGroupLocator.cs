using System.DirectoryServices;
using System.Security.Principal;

namespace Migration;

/// <summary>
/// Locates local groups on a machine
/// </summary>
public static class DirectoryGroupLocator
{
    /// <summary>
    /// Find a group on the given machine whose objectSID matches the given SID
    /// </summary>
    /// <param name="machineName">Target machine name</param>
    /// <param name="sid">SID of the group to find</param>
    /// <returns>The group entry if found, null otherwise</returns>
    public static DirectoryEntry? FindGroupBySid(string machineName, string sid)
    {
        using var machine = new DirectoryEntry("WinNT://" + machineName);

        foreach (DirectoryEntry child in machine.Children)
        {
            if (!child.SchemaClassName.Equals("Group", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var sidBytes = child.Properties["objectSID"]?.Value as byte[];
            if (sidBytes != null)
            {
                var groupSid = new SecurityIdentifier(sidBytes, 0);
                if (groupSid.Value.Equals(sid, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
            }
        }

        return null;
    }
}
