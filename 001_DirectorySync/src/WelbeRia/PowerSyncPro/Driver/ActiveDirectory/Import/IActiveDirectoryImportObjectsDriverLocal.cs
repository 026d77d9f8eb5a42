using System;
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Driver.Data.SearchResults;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Import;

/// <summary>
/// Reads the directory's objects for an import: the highest committed USN, the new and the changed
/// objects, and the further pages of a ranged attribute.
/// </summary>
public interface IActiveDirectoryImportObjectsDriverLocal : ITransient, IDisposable
{
    void SetUpStatusLogging(IDriverStatusLog localStatusLog);

    DirectoryImportState ReturnHighestCommittedUsn(DirectoryConnectionData directoryConnectionData);

    IEnumerable<EntryObjectResult> ReturnNewObjects(DirectoryConnectionData directoryConnectionData,
        string defaultNamingContext, ImportObjectsRemoteData importObjectsCommand);

    IEnumerable<EntryObjectResult> ReturnChangedObjects(DirectoryConnectionData directoryConnectionData,
        string defaultNamingContext, ImportObjectsRemoteData importObjectsCommand);

    EntryObjectResult? LoadPagedAttributeValues(EntryObjectResult entry, DirectoryConnectionData directoryConnectionData,
        string pagedAttribute, string attribute);
}
