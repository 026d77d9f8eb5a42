namespace WelbeRia.PowerSyncPro.ImportExportConfiguration;

public interface IExportConfigurationService
{
    ConfigurationExport ExportConfiguration(bool exportSecrets, bool exportBatchItems);
}

/// <summary>Sends progress messages to the import/export page.</summary>
public interface IImportExportNotificationContext
{
    void PublishMessage(string message);
}

/// <summary>A tenant's configuration as downloaded (JSON) or shown (HTML through XSLT).</summary>
public class ConfigurationExport
{
    public string ConfigurationOptions { get; set; }

    public DateTime UploadDateTime { get; set; }

    public void SetConfigurationOptions(string options)
    {
        ConfigurationOptions = options;
    }

    public void SetUploadDateTime(DateTime uploadDateTime)
    {
        UploadDateTime = uploadDateTime;
    }
}
