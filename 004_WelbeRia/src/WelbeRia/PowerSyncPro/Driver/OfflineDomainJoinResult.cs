/*
 * Reports only whether an offline domain join succeeded, which is false unless set.
 */
namespace WelbeRia.PowerSyncPro.Driver;

public class OfflineDomainJoinResult
{
    public bool WasSuccessful { get; set; }
}
