/*
 * Image choices for a runbook, each with a display name: default, none or custom.
 */
using System.ComponentModel;

namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks;

public enum ImageType
{
    [DisplayName("Default")]
    Default,
    [DisplayName("None")]
    None,
    [DisplayName("Custom")]
    Custom
}
