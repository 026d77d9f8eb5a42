/*
 * Maps a nullable bool to TriStateBoolean: null becomes NotSet, and true and false keep their
 * values.
 */
namespace WelbeRia.PowerSyncPro.Types;

public static class NullableBooleanExtensions
{
    public static TriStateBoolean ToTristateBoolean(this bool? @bool)
        => @bool.HasValue ? (@bool.Value ? TriStateBoolean.True : TriStateBoolean.False) : TriStateBoolean.NotSet;
}
