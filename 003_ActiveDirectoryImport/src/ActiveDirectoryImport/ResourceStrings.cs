using System.Globalization;

namespace ActiveDirectoryImport;

/// <summary>
/// The handlers' strings by number. Their table and its decoder are not in the repository, so no
/// string is recovered: the number itself stands for it.
/// </summary>
internal static class ResourceStrings
{
    public static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
}
