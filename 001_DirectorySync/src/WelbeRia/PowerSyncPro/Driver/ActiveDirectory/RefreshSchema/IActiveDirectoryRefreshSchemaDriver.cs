using System;
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.RefreshSchema;

/// <summary>
/// Reads the directory's details, address books and attributes for a schema refresh.
/// </summary>
public interface IActiveDirectoryRefreshSchemaDriver : IDisposable
{
    void SetUpStatusLogging(IDriverStatusLog localStatusLog);

    DirectoryInfo GetDirectoryInfo(DirectoryConnectionData directoryConnection);

    IEnumerable<AddressBook> GetAddressBooks(DirectoryConnectionData directory, DirectoryInfo latestDirectoryInfo);

    IEnumerable<DirectoryAttributeDetail> GetAttributes(DirectoryConnectionData directory,
        DirectoryInfo latestDirectoryInfo);
}
