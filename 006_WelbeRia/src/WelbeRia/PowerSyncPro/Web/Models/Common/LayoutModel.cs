/*
 * Holds the area name for a layout; it stays null unless assigned.
 */
namespace WelbeRia.PowerSyncPro.Web.Models.Common;

public class LayoutModel
{
    public LayoutModel()
    {
    }

    public string Area { get; set; }
}
