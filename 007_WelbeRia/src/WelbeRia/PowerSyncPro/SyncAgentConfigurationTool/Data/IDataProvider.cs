/*
 * Contract for loading the full list of domain details and writing a replacement list back.
 */
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Model;

namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data;

public interface IDataProvider
{
    List<DomainDetail> Read();

    void Write(IEnumerable<DomainDetail> data);
}
