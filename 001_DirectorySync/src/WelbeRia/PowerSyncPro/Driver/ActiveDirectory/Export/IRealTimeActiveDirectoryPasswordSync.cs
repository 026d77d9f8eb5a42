using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Export;

/// <summary>
/// Sets a password that another agent caught changing, as soon as it arrives.
/// </summary>
public interface IRealTimeActiveDirectoryPasswordSync : ITransient
{
    void SetUpStatusLogging(IRealTimePasswordSyncLog statusLog);

    bool SyncPassword(PasswordSetHeader passwordSetHeader, PasswordToken token, DirectoryConnectionData directoryConnectionData);
}
