/*
 * Runbook phases numbered in steps of 100, from Startup to Completion; Invalid is 1, so a default
 * 0 matches no member.
 */
using System.ComponentModel;

namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks;

public enum RunbookPhase
{
    [DisplayName("Invalid")]
    Invalid = 1,
    [DisplayName("Startup")]
    Startup = 100,
    [DisplayName("Device State")]
    DeviceState = 200,
    [DisplayName("Permissions")]
    Permissions = 300,
    [DisplayName("Applications")]
    Apps = 400,
    [DisplayName("Completion")]
    Completion = 500
}
