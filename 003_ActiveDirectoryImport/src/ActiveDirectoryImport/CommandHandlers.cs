using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace ActiveDirectoryImport;

// One interface per activity: the handler that the runner resolves for it, with its client and the
// type of the command's data.

internal interface IImportStreamHandler : ICommandHandler<ImportObjectsProcess.ImportObjectsProcessClient, ImportObjectsRemoteData>
{
}

internal interface ICommandProcessor : ICommandHandler<RefreshSchemaProcess.RefreshSchemaProcessClient, object>
{
}

internal interface IExportObjectsHandler : ICommandHandler<ExportObjectsProcess.ExportObjectsProcessClient, ExportObjectsRemoteData>
{
}

internal interface IImportContainersHandler : ICommandHandler<ImportContainersProcess.ImportContainersProcessClient, object>
{
}

internal interface IPasswordSyncProcessHost : ICommandHandler<PasswordSyncProcess.PasswordSyncProcessClient, PasswordSyncRemoteData>
{
}

internal interface ISyncStreamHandler : ICommandHandler<SidHistorySyncProcess.SidHistorySyncProcessClient, SidHistorySyncRemoteData>
{
}
