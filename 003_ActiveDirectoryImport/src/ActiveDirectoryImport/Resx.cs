using System.Resources;

namespace ActiveDirectoryImport;

/// <summary>The import handlers' strings, from Resx.resx.</summary>
internal static class Resx
{
    private static readonly ResourceManager ResourceManager = new(typeof(Resx));

    internal static string Process_Import => ResourceManager.GetString(nameof(Process_Import))!;

    internal static string Error_Downloading_Partial_Attributes => ResourceManager.GetString(nameof(Error_Downloading_Partial_Attributes))!;
}
