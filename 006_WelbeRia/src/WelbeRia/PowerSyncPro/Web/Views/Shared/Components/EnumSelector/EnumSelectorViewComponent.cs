/*
 * Turns the arguments for an enum drop-down into an EnumSelectorViewModel and renders the
 * component's default view. The element id gets a prefix for the mode, and view mode both marks
 * the field read-only and drops the required flag.
 */
using System;
using WelbeRia.PowerSyncPro.Web.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Views.Shared.Components.EnumSelector;

public class EnumSelectorViewComponent : PowerSyncProViewComponent
{
    public IViewComponentResult Invoke(
        string name,
        string label,
        Type enumType,
        int? ignoreValue = null,
        int? selectedValue = null,
        bool isRequired = false,
        bool isEdit = false,
        bool isView = false,
        bool includeRow = true,
        bool isDisabled = false,
        bool includeEmptyEntry = true,
        string inputDataAttribute = null
    )
    {
        // isEdit wins when both flags are set, so for name "Status" the id is edit-Status,
        // view-Status or plain Status.
        var prefixId = isEdit ? "edit-" : isView ? "view-" : string.Empty;
        var model = new EnumSelectorViewModel
        {
            EnumType = enumType,
            Id = $"{prefixId}{name}",
            IsRequired = isRequired && !isView,
            Label = label,
            Name = name,
            SelectedValue = selectedValue,
            IsReadOnly = isView,
            IsHalfSize = !includeRow,
            IsDisabled = isDisabled,
            IncludeEmptyEntry = includeEmptyEntry,
            IgnoreValue = ignoreValue,
            InputDataAttribute = inputDataAttribute
        };
        return View(model);
    }
}
