/*
 * Two public mutable static key strings, null until some code assigns them.
 */
namespace Migration;

public static class SettingKeys
{
    public static string DefaultKey;

    public static string FallbackKey;
}
