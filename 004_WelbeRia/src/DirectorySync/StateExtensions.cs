/*
 * Classifies DirectoryScope values. AllDirectories counts as both terminal and running-or-pending,
 * EntraId only as terminal, and ActiveDirectory only as running-or-pending.
 */
namespace DirectorySync;

public static class StateExtensions
{
    public static bool IsTerminalState(this DirectoryScope type)
    {
        return type == DirectoryScope.EntraId || type == DirectoryScope.AllDirectories;
    }

    public static bool IsRunningOrPending(this DirectoryScope type)
    {
        return type == DirectoryScope.ActiveDirectory || type == DirectoryScope.AllDirectories;
    }
}
