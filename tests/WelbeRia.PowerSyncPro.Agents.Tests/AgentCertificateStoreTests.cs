using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.DependencyInjection;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.Agents.Tests;

public class AgentCertificateStoreTests : AgentTestBase
{
    [Fact]
    public void Peer_certificates_follow_the_server_list()
    {
        using var provider = AgentServices().BuildServiceProvider();
        provider.GetRequiredService<IAgent>();
        var storage = provider.GetRequiredService<IAgentCertificatesStorage>();
        using var first = CreateCertificate("PSP Peer One");
        using var second = CreateCertificate("PSP Peer Two");
        var firstId = Guid.NewGuid();
        var secondId = Guid.NewGuid();

        storage.StoreCertificates(Header(new AgentPublicDetails(firstId, first.Export(X509ContentType.Cert)), new AgentPublicDetails(secondId, second.Export(X509ContentType.Cert))));
        Assert.Equal(first.Thumbprint, storage.LoadCertificate(firstId)?.Thumbprint);
        Assert.Equal(second.Thumbprint, storage.LoadCertificate(secondId)?.Thumbprint);

        storage.StoreCertificates(Header(new AgentPublicDetails(secondId, second.Export(X509ContentType.Cert))));
        Assert.Null(storage.LoadCertificate(firstId));
        Assert.Equal(second.Thumbprint, storage.LoadCertificate(secondId)?.Thumbprint);

        storage.StoreCertificates(Header());
        Assert.Null(storage.LoadCertificate(secondId));
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser, OpenFlags.ReadOnly);
        Assert.Empty(store.Certificates.Find(X509FindType.FindByThumbprint, second.Thumbprint, false));
    }

    private static AgentPublicDetailsHeader Header(params AgentPublicDetails[] details) => new() { OtherAgentDetails = details.ToList() };
}
