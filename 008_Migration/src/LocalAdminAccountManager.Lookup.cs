using System.DirectoryServices;

namespace Migration;

internal partial class LocalAdminAccountManager
{
    // True when the machine has a local user with this name.
    private static bool FallbackUserExists(DirectoryEntry machineDirectory, string username)
    {
        foreach (DirectoryEntry child in machineDirectory.Children)
        {
            using (child)
            {
                if (child.SchemaClassName.Equals("User", StringComparison.OrdinalIgnoreCase) &&
                    child.Name.Equals(username, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
