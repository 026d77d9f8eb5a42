/*
 * Handles the Windows service lifetime and also listens for session changes. On each user logon it
 * asks the process manager for the name tied to that session and removes it from the topic client.
 * The work runs under a lock, so logon events are handled one at a time.
 */
using System.ServiceProcess;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Migration;

internal class AgentServiceLifetime:
    WindowsServiceLifetime
{
    private readonly IProcessManager _processManager;
    private readonly ITopicClient _topicClient;
    private readonly object _lock = new();
    
    public AgentServiceLifetime(
        IHostEnvironment environment, 
        IHostApplicationLifetime applicationLifetime, 
        ILoggerFactory loggerFactory,
        IOptions<HostOptions> optionsAccessor,
        IProcessManager processManager,
        ITopicClient topicClient) 
        : base(environment, applicationLifetime, loggerFactory, optionsAccessor)
    {
        // Without this flag the service control manager does not send session events, so
        // OnSessionChange would never run.
        CanHandleSessionChangeEvent = true;
        _processManager = processManager;
        _topicClient = topicClient;
    }
    
    protected override void OnSessionChange(SessionChangeDescription changeDescription)
    {
        if(changeDescription.Reason != SessionChangeReason.SessionLogon)return;
        lock (_lock)
        {
            var wsSession = _processManager.GetProcessName(changeDescription.SessionId);
            // A null name means nothing is known for this session, so there is nothing to remove.
            if (wsSession != null)
            {
                _topicClient.Remove(wsSession);
            }
        }
    }
}
