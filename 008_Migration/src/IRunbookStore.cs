/*
 * Public store that adds PathPattern entries, searches them by profile and filter, and handles
 * ids.
 */
using System.Collections.Generic;

namespace Migration;

public interface IRunbookStore
{
    void Add(PathPattern runbook);

    List<PathPattern> Search(UserProfile profile, string filter);

    void Remove(string id);

    bool Exists(string id);
}
