namespace WelbeRia.PowerSyncPro.Web.Views.Shared.Components.FormFileChooser;

public enum FileType
{
    Image,
    Zip
}
