/*
 * Keeps domain details in memory only, starting with two fixed entries, so Read returns whatever
 * the last Write stored.
 */
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Model;

namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Mock;

public class MockDataProvider : IDataProvider
{
    private List<DomainDetail> domainDetails;

    public MockDataProvider()
    {
        this.domainDetails = [new DomainDetail("CYCLOPS", "SC"), new DomainDetail("PHOTONWAVING", "LV")];
    }

    public List<DomainDetail> Read()
    {
        // Returns the stored list itself, so changes a caller makes to it show up in later reads.
        return this.domainDetails;
    }

    public void Write(IEnumerable<DomainDetail> data)
    {
        // ToList builds a new list, so later changes to the caller's sequence do not alter what
        // Read returns.
        this.domainDetails = data.ToList();
    }
}
