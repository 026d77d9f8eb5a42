namespace WelbeRia.PowerSyncPro;

/// <summary>
/// string.Split(string) of .NET Core, which .NET Framework 4.8 lacks; the linked 001 sources call it.
/// </summary>
internal static class StringSplitExtensions
{
    public static string[] Split(this string value, string separator) =>
        value.Split(new[] { separator }, StringSplitOptions.None);
}
