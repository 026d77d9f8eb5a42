/*
 * Export operations with display names; None is the zero default and UpdateFromRecycleBin is
 * listed last.
 */
using System.ComponentModel;

namespace WelbeRia.PowerSyncPro.Driver;

public enum ExportAction
{
    [DisplayName("None")]
    None,
    [DisplayName("Create")]
    Create,
    [DisplayName("Update")]
    Update,
    [DisplayName("Delete")]
    Delete,
    [DisplayName("Update from Recycle Bin")]
    UpdateFromRecycleBin
}
