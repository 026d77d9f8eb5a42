using System;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Export;

/// <summary>
/// Adds the SID of a source account to the SID history of its target account.
/// </summary>
public interface IActiveDirectorySidHistoryDriverLocal : ITransient, IDisposable
{
    void SetUpStatusLogging(IDriverStatusLog localStatusLog);

    void InitialiseConnection(DirectoryConnectionData sourceConnectionData, DirectoryConnectionData targetConnectionData);

    SidHistorySyncResult SyncSidHistory(string sourceSamAccountName, string targetSamAccountName);
}
