/*
 * Holds process-wide static settings: five string keys, an export command and JSON serializer
 * options, each null until assigned.
 */
#nullable disable

namespace DirectorySync;

public static class ConfigKeys
{
    public static string DomainKey;
    public static string UserKey;
    public static string GroupKey;
    public static string ContainerKey;
    public static string SettingKey;
}

internal sealed class OptionsHolder
{
    internal static ExportObjectCommand Options;
}

internal sealed class JsonSettings
{
    internal static System.Text.Json.JsonSerializerOptions Options;
}
