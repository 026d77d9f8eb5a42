using Abp.AspNetCore.SignalR.Hubs;

namespace WelbeRia.PowerSyncPro.Configuration.ImportExport.Hubs;

/// <summary>Tells the import/export page how a configuration export goes.</summary>
public class ImportExportConfigurationHub : AbpHubBase
{
}
