using System;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Driver.Data.ExportCommand;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Export;

/// <summary>
/// Writes the objects an export sends to the directory.
/// </summary>
public interface IActiveDirectoryExportObjectDriverLocal : ITransient, IDisposable
{
    void SetUpStatusLogging(IDriverStatusLog localStatusLog);

    void InitialiseConnection(DirectoryConnectionData directoryConnectionData);

    void SetUpForRecycleBin(DirectoryConnectionData directoryConnectionData);

    ExportObjectOutput ExportObject(ExportObjectCommand exportObjectCommand, DirectoryConnectionData directoryConnectionData,
        SyncProfileData syncProfile);
}
