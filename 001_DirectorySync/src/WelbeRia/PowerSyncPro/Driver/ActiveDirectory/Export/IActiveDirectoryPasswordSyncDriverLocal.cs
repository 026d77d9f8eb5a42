using System;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Export;

/// <summary>
/// Copies passwords from accounts of a source directory to accounts of the target directory.
/// </summary>
public interface IActiveDirectoryPasswordSyncDriverLocal : ITransient, IDisposable
{
    void SetUpStatusLogging(IDriverStatusLog localStatusLog);

    bool InitialiseConnection(DirectoryConnectionData sourceConnectionData, DirectoryConnectionData targetConnectionData);

    bool SyncPassword(string sourceObjectGuid, string targetObjectGuid, string targetSamAccountName,
        string sourceObjectName, string targetObjectName, long? passwordLastSet);
}
