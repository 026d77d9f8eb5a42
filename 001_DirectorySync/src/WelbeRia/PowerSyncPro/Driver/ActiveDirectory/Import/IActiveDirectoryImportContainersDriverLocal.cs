using System;
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Import;

/// <summary>
/// Lists the directory's containers (organizational units).
/// </summary>
public interface IActiveDirectoryImportContainersDriverLocal : ITransient, IDisposable
{
    void SetUpStatusLogging(IDriverStatusLog localStatusLog);

    IList<ContainerDetails> GetContainers(DirectoryConnectionData directory);
}
