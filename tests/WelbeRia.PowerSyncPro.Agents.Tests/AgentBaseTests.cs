using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32;

namespace WelbeRia.PowerSyncPro.Agents.Tests;

public class AgentBaseTests : AgentTestBase
{
    private const string TcpipParameters = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters";

    [Fact]
    public void Identity_is_discovered_once_kept_in_the_settings_and_reloaded_on_reset()
    {
        Registry.SetValue(TcpipParameters, "Domain", "corp.example");
        var agent = new TestAgent(NullLoggerFactory.Instance);
        Assert.Equal("corp.example", agent.DomainName);
        Assert.False(string.IsNullOrWhiteSpace(agent.ComputerName));

        Registry.SetValue(TcpipParameters, "Domain", "new.example");
        var restarted = new TestAgent(NullLoggerFactory.Instance);
        Assert.Equal("corp.example", restarted.DomainName);
        Assert.Equal(agent.ComputerName, restarted.Settings.GetValue(SettingKeys.ComputerName));

        Assert.True(restarted.EnsureDomainLoaded(forceReset: true));
        Assert.Equal("new.example", restarted.DomainName);
        Assert.Equal("new.example", new TestAgent(NullLoggerFactory.Instance).DomainName);
    }
}
