/*
 * Packs the arguments for a file input into a FormFileChooserViewModel and renders the component's
 * default view with it. Every argument is optional. Strings default to empty, the file type
 * defaults to Image and the download area defaults to License. Each value is copied across without
 * change.
 */
using WelbeRia.PowerSyncPro.Authorization;
using WelbeRia.PowerSyncPro.Web.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Views.Shared.Components.FormFileChooser;

public class FormFileChooserViewComponent : PowerSyncProViewComponent
{
    public IViewComponentResult Invoke(
        string labelText = "",
        bool isViewOnly = false,
        bool isEdit = false,
        string idPrefix = "",
        string inputName = "",
        string existingFileName = "",
        bool showDownloadButton = false,
        FileType fileType = FileType.Image,
        string helpText = "",
        PermissionArea downloadRequiredArea = PermissionArea.License,
        string extraInputClasses = ""
    )
    {
        var model = new FormFileChooserViewModel
        {
            LabelText = labelText,
            ExistingFileName = existingFileName,
            FileType = fileType,
            IdPrefix = idPrefix,
            InputName = inputName,
            IsEdit = isEdit,
            IsViewOnly = isViewOnly,
            ShowDownloadButton = showDownloadButton,
            HelpText = helpText,
            DownloadArea = downloadRequiredArea,
            ExtraInputClasses = extraInputClasses
        };

        return View(model);
    }
}
