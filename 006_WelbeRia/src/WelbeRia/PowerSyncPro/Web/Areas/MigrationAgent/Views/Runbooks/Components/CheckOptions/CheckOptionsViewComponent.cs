/*
 * Builds a view model from an array of icon, text and initial-value tuples plus label, size and
 * view-mode settings, then renders the component's default view with it.
 */
using System.Linq;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos.DataDtos;
using WelbeRia.PowerSyncPro.MigrationAgent.RunbookTemplateMessages;
using WelbeRia.PowerSyncPro.Web.Resources;
using WelbeRia.PowerSyncPro.Web.Views;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Views.Runbooks.Components.CheckOptions;

public class CheckOptionsViewComponent : PowerSyncProViewComponent
{
    public IViewComponentResult Invoke((string Icon, string Text, bool IntialValue)[] items, string label = null, int rowSize = 3, bool isView = false)
    {
        CheckOptionsViewModal newValue = new CheckOptionsViewModal()
        {
            IsView = isView,
            ColSize = rowSize,
            Label = label,
            Items = items.Select(o => new CheckOptionViewModal
            {
                Icon = o.Icon, Text = o.Text, InitialValue = o.IntialValue
            }).ToList()
        };
        return View(newValue);
    }
}
