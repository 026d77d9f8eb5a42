/*
 * Reverses the nullable mapping: NotSet becomes null, False and True become their bool values, and
 * any undefined enum value also becomes null.
 */
namespace WelbeRia.PowerSyncPro.Types;

public static class TriStateBooleanExtensions
{
    public static bool? ToNullableBoolean(this TriStateBoolean triStateBoolean)
    {
        return triStateBoolean switch
        {
            TriStateBoolean.NotSet => null,
            TriStateBoolean.False => false,
            TriStateBoolean.True => true,
            _ => null
        };
    }
}
