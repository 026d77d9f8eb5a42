using System;
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Driver.Data.SearchResults;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Import;

/// <summary>
/// Reads the objects deleted since a USN, for an incremental import.
/// </summary>
public interface IActiveDirectoryDeletedObjectsDriverLocal : ITransient, IDisposable
{
    IEnumerable<EntryObjectResult> ReturnDeletedResults(long nextObjectUsn,
        DirectoryConnectionData directoryConnectionData, string defaultNamingContext);
}
