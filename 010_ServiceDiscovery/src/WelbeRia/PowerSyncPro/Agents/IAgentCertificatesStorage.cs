/*
 * Declares loading an agent's certificate by id and storing certificates from agent public
 * details.
 */
using WelbeRia.PowerSyncPro.Driver.Data;
using System.Security.Cryptography.X509Certificates;

namespace WelbeRia.PowerSyncPro.Agents;

public interface IAgentCertificatesStorage
{
    X509Certificate2 LoadCertificate(Guid agentId);
    void StoreCertificates(AgentPublicDetailsHeader details);
}
