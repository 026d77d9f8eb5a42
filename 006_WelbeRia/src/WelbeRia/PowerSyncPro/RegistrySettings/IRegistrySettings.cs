namespace WelbeRia.PowerSyncPro.RegistrySettings;

public enum AppFeatures
{
    DisableEventLogScheduling,
    DisableDeleteSyncProfile
}

public enum RegistrySetting
{
    EXPORT_RECYCLE_BIN_FOLDER
}

/// <summary>The server's machine-wide settings (the registry on Windows).</summary>
public interface IRegistrySettings
{
    RegistrySettingValue Get(AppFeatures feature);

    string GetString(RegistrySetting setting);

    CommonSettingsDto GetCommonSetting();
}

public class RegistrySettingValue
{
    public bool? Bool { get; set; }
}

public class CommonSettingsDto
{
}
