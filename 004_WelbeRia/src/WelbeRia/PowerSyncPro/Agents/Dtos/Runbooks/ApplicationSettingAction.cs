/*
 * Choices for an application setting, each tagged with a display label.
 */
using System.ComponentModel;

namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks;

public enum ApplicationSettingAction
{
    [DisplayName("Leave Alone")]
    LeaveAlone,
    [DisplayName("Clear")]
    Clear,
    [DisplayName("Set")]
    Set
}
