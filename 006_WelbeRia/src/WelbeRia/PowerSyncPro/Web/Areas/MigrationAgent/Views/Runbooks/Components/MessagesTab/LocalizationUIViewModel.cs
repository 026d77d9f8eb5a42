/*
 * Pairs a dialog DTO with an id prefix, from which it derives a disabled flag and an HTML tab id.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.DialogDtos;
using Microsoft.AspNetCore.Html;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Views.Runbooks.Components.MessagesTab;

public class LocalizationUIViewModel<T> where T : DialogDtoBase
{
    public T Dialog { get; set; }
    public string IdPrefix { get; set; }
    public bool Disabled => string.Equals(IdPrefix, "view-");
    /// <summary>
    /// Uses the dialog's runtime type name, so a subclass instance yields its own name rather than
    /// T's.
    /// </summary>
    public string TabId => $"{IdPrefix}{Dialog.GetType().Name}-tab-content";
}
