/*
 * Agent payload requesting an offline domain join package for one runbook and device name.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks
{
    public class AgentRequestOfflineDomainJoinPackagePayload : AgentPayload
    {
        public Guid RunbookId { get; set; }
        public string PackageDeviceName { get; set; }
    }
}
