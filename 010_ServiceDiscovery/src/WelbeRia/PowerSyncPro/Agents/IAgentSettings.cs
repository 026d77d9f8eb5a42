/*
 * Declares a named-value settings store with typed setters, reads returned as object, deletion of
 * keys or all settings, and a RegistryKey base.
 */
using Microsoft.Win32;

namespace WelbeRia.PowerSyncPro.Agents;

public interface IAgentSettings
{
    void DeleteKey(string name);
    object GetValue(string name);
    void SetValue(string name, string value);
    void SetValue(string name, bool value);
    void SetValue(string name, byte[] value);
    void SetValue(string name, string[] value);
    void DeleteAllSettings();
    RegistryKey GetBaseKey(bool writable);
    void SetValue(string name, int value);
}
