/*
 * Keeps an agent's settings as registry values under a WelbeRia key, with one subkey per agent
 * type named by agentType.GetName(). The static IsRunningUnderTest flag moves the value accessors
 * from HKEY_LOCAL_MACHINE to HKEY_CURRENT_USER, so it must be set before the first read or write.
 * The SetValue overloads choose the registry value kind from the argument type. The delete methods
 * remove one value, the test subtree or the agent's whole subtree.
 */
using Microsoft.Win32;
using System;


namespace WelbeRia.PowerSyncPro.Agents;

public class AgentSettings : IAgentSettings
{
    public const string PSK = "PSK";
    public const string URL = "URL";
    internal const string AgentCertificate = "AgentCertificate";
    internal const string ServerCertificate = "ServerCertificate";
    internal const string RegisterComplete = "RegisterComplete";
    internal const string UpdateRegisteredDomain = "UpdateRegisteredDomain";
    internal const string ComputerName = "ComputerName";
    internal const string DomainName = "DomainName";
    internal const string DomainSid = "DomainSid";
    internal const string ForceRegister = "ForceRegister";
    internal const string AgentId = "AgentId";
    const string RegistrySubKey = "SOFTWARE\\WelbeRia";
    const string RegisteryPathMachine = @"HKEY_LOCAL_MACHINE\SOFTWARE\WelbeRia";
    const string RegisteryPathUser = @"HKEY_CURRENT_USER\SOFTWARE\WelbeRia";
 
    /// <summary>
    /// Applies to the whole process, so it affects every instance and the static GetBaseKey. It is
    /// read on each call rather than captured at construction.
    /// </summary>
    public static bool IsRunningUnderTest;
    readonly IAgent agent;

    public AgentSettings(IAgent agent)
    {
        this.agent = agent;
    }
    /// <summary>
    /// Returns null when the agent's key does not exist. The caller owns the returned key and must
    /// dispose it.
    /// </summary>
    public RegistryKey? GetBaseKey(bool writable)
    {
        return Registry.LocalMachine.OpenSubKey(Path(agent.AgentType), writable);
    }
    public static RegistryKey? GetBaseKey(AgentType agentType, bool writable)
    {
        return Registry.LocalMachine.OpenSubKey(Path(agentType), writable);
    }


    string BasePath()
    {
        return BasePath(agent.AgentType);
    }

    /// <summary>
    /// Builds the full key name that Registry.GetValue and SetValue need, hive included. For
    /// example, under test an agent type whose GetName() is "AgentService" gives
    /// HKEY_CURRENT_USER\SOFTWARE\WelbeRia\AgentService.
    /// </summary>
    static string BasePath(AgentType agentType)
    {
        if (IsRunningUnderTest)
            return @"HKEY_CURRENT_USER\SOFTWARE\WelbeRia" + "\\" + agentType.GetName();
        return @"HKEY_LOCAL_MACHINE\SOFTWARE\WelbeRia" + "\\" + agentType.GetName();
    }

    static string Path(AgentType agentType)
    {
        if (IsRunningUnderTest)
            return @"SOFTWARE\WelbeRia\" + agentType.GetName();
        return @"SOFTWARE\WelbeRia\" + agentType.GetName();
    }
    
    /// <summary>
    /// Does nothing outside test mode. It removes only the AgentService subtree under the current
    /// user's key, and any exception is swallowed.
    /// </summary>
    public static void DeleteTestingSettings()
    {
        if (IsRunningUnderTest == false)
            return;
        try
        {
            using var registrykey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\WelbeRia", true);
            if (registrykey != null)
            {
                if (registrykey.OpenSubKey("AgentService") != null)
                    registrykey.DeleteSubKeyTree("AgentService", false);
            }
        }
        catch (Exception)
        {
        }
    }
    
    /// <summary>
    /// Returns null both when the agent's key is missing and when the value is absent.
    /// </summary>
    public object? GetValue(string name)
    {
        return Microsoft.Win32.Registry.GetValue(BasePath(), name, null);
    }

    /// <summary>
    /// Registry.SetValue creates a missing key, so no setup call is needed before the first write.
    /// </summary>
    public void SetValue(string name, string value)
    {
        Microsoft.Win32.Registry.SetValue(BasePath(), name, value, RegistryValueKind.String);
    }

    public void SetValue(string name, int value)
    {
        Microsoft.Win32.Registry.SetValue(BasePath(), name, value, RegistryValueKind.DWord);
    }

    public void SetValue(string name, string[] value)
    {
        Microsoft.Win32.Registry.SetValue(BasePath(), name, value, RegistryValueKind.MultiString);
    }

    public void SetValue(string name, bool value)
    {
        // A bool is stored as a DWORD, 1 for true and 0 for false.
        Registry.SetValue(BasePath(), name, value ? 1 : 0, RegistryValueKind.DWord);
    }

    public void SetValue(string name, byte[] value)
    {
        Registry.SetValue(BasePath(), name, value, RegistryValueKind.Binary);
    }
    /// <summary>
    /// Removes a named value, not a subkey. Passing false makes a missing value a no-op, and a
    /// missing agent key returns quietly.
    /// </summary>
    public void DeleteKey(string name)
    {
        if (IsRunningUnderTest)
        {
            DeleteKeyTest(name);
        }
        else
        {
            using var registrykey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WelbeRia" + "\\" + agent.AgentType.GetName(), true);
            if (registrykey == null)
                return;
            registrykey.DeleteValue(name, false);
        }
    }

    void DeleteKeyTest(string name)
    {
        using var registrykey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\WelbeRia" + "\\" + agent.AgentType.GetName(), true);
        registrykey?.DeleteValue(name, false);
    }

    /// <summary>
    /// Deletes the agent's subtree, then deletes the shared WelbeRia key once no subkeys remain.
    /// GetSubKeyNames counts only subkeys, so values stored on that key do not keep it.
    /// </summary>
    public void DeleteAllSettings()
    {
        Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WelbeRia" + "\\" + agent.AgentType.GetName(), false);
        using var registrykey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WelbeRia", true);
        if (registrykey != null)
        {
            if (registrykey.GetSubKeyNames().Length == 0)
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\WelbeRia", false);
        }
    }
}
