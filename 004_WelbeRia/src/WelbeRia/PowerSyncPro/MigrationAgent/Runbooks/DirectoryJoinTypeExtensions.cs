/*
 * Checks a device's join state against an expected DirectoryJoinType, and tells whether that type
 * is AzureAD.
 */
namespace WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

public static class DirectoryJoinTypeExtensions
{
    public static bool DoesMatchType(this DirectoryJoinType expectedType, bool isAzureJoined, bool isActiveDirectoryJoined)
    {
        switch (expectedType)
        {
            // None is automatically a match
            case DirectoryJoinType.None:
                return true;
            // Each specific type requires the other join to be absent, so a device joined to both
            // matches only None.
            case DirectoryJoinType.ActiveDirectory:
                return isActiveDirectoryJoined && (!isAzureJoined);
            case DirectoryJoinType.AzureAD:
                return isAzureJoined && (!isActiveDirectoryJoined);
        }

        // Any other value counts as a match.
        return true;
    }

    public static bool IsAzure(this DirectoryJoinType expectedType)
    {
        if (expectedType == DirectoryJoinType.AzureAD)
        {
            return true;
        }
        return false;
    }
}
