using Microsoft.Extensions.DependencyInjection;

namespace WelbeRia.PowerSyncPro.Agents.Tests;

public class AgentRegistrationTests : AgentTestBase
{
    [Fact]
    public void Registers_with_the_server_then_deregisters_through_the_signed_api()
    {
        using var serverCertificate = CreateCertificate("PSP Test Server");
        using var server = new AgentServer(serverCertificate);
        using var provider = AgentServices().BuildServiceProvider();
        var agent = provider.GetRequiredService<IAgent>();
        agent.Settings.SetValue(nameof(GlobalSettings.PowerSyncProKey), server.PreSharedKey);
        agent.Settings.SetValue("url", server.Url + "/Agent");
        var registration = provider.GetRequiredService<IAgentRegistration>();

        Assert.False(registration.IsRegistered());
        Assert.True(registration.Register(server.Url, throwOnError: true));

        Assert.Equal(server.AgentId, agent.AgentId);
        Assert.Null(agent.Settings.GetValue(nameof(GlobalSettings.PowerSyncProKey)));
        Assert.Equal(serverCertificate.Thumbprint, agent.Settings.GetValue(AgentConstants.SERVER_THUMBPRINT_SETTING_NAME));
        // A fresh registration object finds both certificates again through the settings and the store.
        Assert.True(provider.GetRequiredService<IAgentRegistration>().IsRegistered());

        Assert.True(registration.Deregister());
        Assert.False(registration.IsRegistered());
        Assert.Equal(new[] { "/Agent/Register", "/Agent/Register", "/Agent/Deregister" }, server.Calls);
    }

    [Fact]
    public void Registration_without_a_pre_shared_key_fails_with_its_reason()
    {
        using var server = new AgentServer(CreateCertificate("PSP Test Server"));
        using var provider = AgentServices().BuildServiceProvider();

        var error = Assert.Throws<AgentRegistrationException>(() =>
            provider.GetRequiredService<IAgentRegistration>().Register(server.Url, throwOnError: true));

        Assert.Equal(AgentRegistrationFailureReason.PSKMissing, error.Reason);
        Assert.Empty(server.Calls);
    }
}
