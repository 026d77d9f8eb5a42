using Microsoft.Extensions.Logging;

namespace Migration;

/// <summary>
/// The agent's push channel: the user topics (SIDs) of completed runbooks it listens on. The server
/// offers no push endpoint for agents, so the channel only keeps its topics and the agent's loop
/// polls for runbooks.
/// </summary>
[HostedService]
public class TopicClient(ILogger<TopicClient> logger) : ITopicClient
{
    private readonly HashSet<string> _topics = new(StringComparer.OrdinalIgnoreCase);
    private IAccountStore _accountStore;
    private CancellationToken _cancellationToken;
    private bool _connected;

    public void AddTopics(IEnumerable<string> topics, Runbook runbook)
    {
        lock (_topics)
        {
            foreach (var topic in topics) _topics.Add(topic);
        }
    }

    public void Flush(IAccountStore accountStore, CancellationToken cancellationToken)
    {
        _accountStore = accountStore;
        _cancellationToken = cancellationToken;
        lock (_topics) _topics.Clear();
    }

    public void Connect()
    {
        if (_connected || _cancellationToken.IsCancellationRequested) return;
        _connected = true;
        logger.LogInformation("No push channel on the server; runbooks are polled");
    }

    public void Remove(string name)
    {
        lock (_topics) _topics.Remove(name);
    }

    public void Reset()
    {
        _connected = false;
        Connect();
    }
}
