/*
 * Carries a target container name and a flag to create the target OU.
 */
namespace WelbeRia.PowerSyncPro;

public class SyncProfileData
{
    public string TargetContainerName { get; set; }
    public bool CreateTargetOu { get; set; }
}
