/*
 * States of one export batch item; None (0) is the default, set apart from Completed and Failed.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data.Export;

public enum BatchItemStatus
{
    None = 0,
    Completed = 1,
    Failed = 2
}
