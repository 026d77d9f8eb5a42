/*
 * Server payload returning an offline domain join package as raw bytes.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks
{
    public class ServerOfflineDomainJoinPayload : ServerPayload
    {
        public byte[] OfflineDomainJoinPackage { get; set; }
    }
}
