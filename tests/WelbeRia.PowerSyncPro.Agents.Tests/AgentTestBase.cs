using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelbeRia.PowerSyncPro.Agents.Tests;

/// <summary>The agent a host would supply: the library's AgentBase for one agent type.</summary>
public sealed class TestAgent(ILoggerFactory logger) : AgentBase(null, logger)
{
    public override AgentType AgentType => AgentType.SyncAgent;
}

/// <summary>
/// Each test gets its own registry folder and the agent services wired as an agent host does.
/// </summary>
public abstract class AgentTestBase : IDisposable
{
    private readonly DirectoryInfo _registryFolder = Directory.CreateTempSubdirectory("agents-registry");

    protected AgentTestBase()
    {
        Environment.SetEnvironmentVariable("WINDOWSHOST_REGISTRY_DIR", _registryFolder.FullName);
    }

    protected static ServiceCollection AgentServices()
    {
        var services = new ServiceCollection();
        AddAgentHost(services);
        return services;
    }

    /// <summary>What an agent host registers around the library's own AddAgentServices.</summary>
    protected static void AddAgentHost(IServiceCollection services)
    {
        services.AddLogging();
        services.AddHttpClient("PowerSyncClient");
        services.AddSingleton<IAgent, TestAgent>();
        services.AddSingleton(sp => sp.GetRequiredService<IAgent>().Settings);
        services.AddAgentServices();
    }

    protected static X509Certificate2 CreateCertificate(string name)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
        using var cert = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("WINDOWSHOST_REGISTRY_DIR", null);
        _registryFolder.Delete(true);
    }
}
