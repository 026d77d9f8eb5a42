/*
 * Exchanges the domain list as JSON over a state channel: Read takes one message, and Write sends
 * the whole list and then disconnects.
 */
using System.Text.Json;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Model;

namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;

public class PipeDataProvider : IDataProvider
{
    private readonly IDomainStateChannel _domainStateChannel;

    public PipeDataProvider(IDomainStateChannel domainStateChannel)
    {
        _domainStateChannel = domainStateChannel;
    }

    public List<DomainDetail> Read()
    {
        var msg = _domainStateChannel.ReadMessage();
        // A null message, or any type other than ProvideDomains, gives an empty list rather than
        // an error.
        return msg?.Type switch
        {
            PipeMessageType.ProvideDomains => JsonSerializer.Deserialize<List<DomainDetail>>(msg.Data),
            _ => new List<DomainDetail>()
        };
    }

    public void Write(IEnumerable<DomainDetail> data)
    {
        _domainStateChannel.WriteMessage(new PipeMessage(
            PipeMessageType.StoreDomains,
            JsonSerializer.Serialize(data)));
        _domainStateChannel.Disconnect();
    }
}
