/*
 * Holds the settings for a file input view and derives an accept string from its file type.
 */
using WelbeRia.PowerSyncPro.Authorization;

namespace WelbeRia.PowerSyncPro.Web.Views.Shared.Components.FormFileChooser;

public class FormFileChooserViewModel
{
    public string LabelText { get; set; }
    public bool IsViewOnly { get; set; }
    public bool IsEdit { get; set; }
    public string IdPrefix { get; set; }
    public string InputName { get; set; }
    public string ExistingFileName { get; set; }
    public bool ShowDownloadButton { get; set; }
    public string HelpText { get; set; }
    public FileType FileType { get; set; }
    public PermissionArea DownloadArea { get; set; }
    public string ExtraInputClasses { get; set; }
    /// <summary>
    /// Image maps to three image MIME types and Zip to the pattern *.zip. Any other FileType gives
    /// an empty string, so no file type is singled out.
    /// </summary>
    public string GetInputAccepts() =>
        FileType switch
        {
            FileType.Image => "image/jpeg, image/png, image/bmp",
            FileType.Zip => "*.zip",
            _ => string.Empty,
        };
}
