/*
 * Announces this agent to the server over a streaming control-loop call, then reads server
 * commands one at a time until the stream ends. Each command is dispatched by activity type.
 * Paused sync activities are verified, decrypted and raised through CommandRequestedEvent.
 * Certificate messages are verified, decrypted and stored. A disabled command stalls the loop for
 * a minute, and any other type is only logged. All handling runs on the thread that called Run, so
 * a slow subscriber or the one-minute wait delays reading the next command.
 */
using System.Text.Json;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Serialization;


namespace WelbeRia.PowerSyncPro.SyncAgent;

public class ControlLoopListener : IControlLoopListener
{
    private readonly IAgent _agent;
    private readonly IDomainStorage _domainStorage;
    private readonly ILogger<ControlLoopListener> _logger;
    private readonly IAgentDataEncryptor _dataEncryptor;
    private readonly IAgentApi _agentApi;
    private readonly IAgentCertificatesStorage _certificatesStorage;

    public ControlLoopListener(
        ILoggerFactory loggerFactory,
        IAgent agent,
        IDomainStorage domainStorage,
        IAgentDataEncryptor dataEncryptor,
        IAgentApi agentApi,
        IAgentCertificatesStorage certificatesStorage)
    {
        _logger = loggerFactory.CreateLogger<ControlLoopListener>();
        _agent = agent;
        _domainStorage = domainStorage;
        _dataEncryptor = dataEncryptor;
        _agentApi = agentApi;
        _certificatesStorage = certificatesStorage;
    }

    public delegate void CommandReceivedEventHandler(object sender, CommandReceivedEventArgs args);

    /// <summary>
    /// Raised only for the six paused activity types. When nothing is subscribed, those commands
    /// are dropped without a log entry.
    /// </summary>
    public event CommandReceivedEventHandler? CommandRequestedEvent;
    
    /// <inheritdoc />
    public void Run(AgentControlLoop.AgentControlLoopClient commandClientProxy, CancellationToken cancellationToken)
    {
        // Identifies the agent to the server, including the thumbprint the encryptor reports as
        // ServerThumbprint.
        var agentRequest = new AgentActiveRequest
        {
            AgentType = RemoteAgentType.PowerSyncAgent,
            ComputerName = _agent.ComputerName,
            DomainName = _agent.DomainName,
            Thumbprint = _dataEncryptor.ServerThumbprint,
            OperatingSystem = _agentApi.OSVersion,
            Version = _agentApi.Version,
        };

        // add the domains...
        var domains = _domainStorage.LoadDomainNames();
        // Domain names are read once per Run, so domains stored later are not reported until Run
        // is called again.
        agentRequest.Domains.AddRange(domains);
        
        // The using declaration disposes the streaming call when the loop ends or an exception
        // leaves Run.
        using var activeLoop = commandClientProxy.AgentAvailable(agentRequest);
        
        // Because of .Result this blocks until the next message arrives. It returns false when the
        // server completes the stream. A faulted or cancelled read is thrown here as an
        // AggregateException, which skips the termination log below.
        while (activeLoop.ResponseStream.MoveNext(cancellationToken).Result)
        {
            var currentActiveCommand = activeLoop.ResponseStream.Current;
            // The next command is not read until this one, including any event handlers, has
            // finished.
            HandleCommand(currentActiveCommand);
        }
        
        _logger.LogInformation("Control Loop has been terminated");
    }
    
    private void HandleCommand(StartActivityCommand args)
    {
        switch (args.ActivityToStart)
        {
            case ActivityType.ActivityTypeInventoryPaused:
            case ActivityType.ActivityTypeAccountPaused:
            case ActivityType.ActivityTypeObjectsPaused:
            case ActivityType.ActivityTypeMembershipPaused:
            case ActivityType.ActivityTypeCredentialsPaused:
            case ActivityType.ActivityTypeStructurePaused:
            {
                byte[]? transmittedData;
                // encrypted data required to give additional information
                if (args.ExtraData == null
                    || _dataEncryptor.VerifyAndDecryptData(args.ExtraData.Data, args.ExtraData.Signature, out transmittedData) == false)
                {
                    // A missing or unverifiable payload does not reject the command: it is still
                    // raised, with null extra data, so subscribers must accept null.
                    transmittedData = null;
                }
                        
                // DirectoryId from the command is passed on as the directory name.
                RequestCommand(
                    args.ActivityToStart,
                    transmittedData,
                    args.CommandCorrelationId,
                    args.DirectoryId,
                    args.LogInfoMessages);
                break;
            }

            case ActivityType.ActivityTypeCertificateUpdate:
            {
                _logger.LogInformation("Server Certificate update request");
                
                // A missing payload or one that fails verification is ignored without a warning,
                // and the stored certificate stays unchanged.
                if (args.ExtraData != null)
                {
                    // encrypted data required to give additional information
                    if(_dataEncryptor.VerifyAndDecryptData(args.ExtraData.Data, args.ExtraData.Signature, out var transmittedData))
                    {
                        // The decrypted bytes are JSON read with the shared remote-agent options,
                        // and only the Certificate value is kept.
                        var updatePayload = JsonSerializer.Deserialize<UpdatedCertificatePayload>(transmittedData, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions)!;

                        _dataEncryptor.StoreServerCertificate(updatePayload.Certificate);
                    }
                }

                break;
            }

            case ActivityType.ActivityTypeDisabled:
            {
                // The activity type has been set to disabled for now. We are not processing this activity
                _logger.LogWarning("Agent has been disabled, pausing handling for 1 minute");
                
                // just wait for one minute
                var waitOneMinute = TimeSpan.FromMinutes(1);
                // Blocks the control-loop thread, so no commands are read for the minute and the
                // cancellation token is not checked while waiting.
                Thread.Sleep((int)waitOneMinute.TotalMilliseconds);
                break;
            }

            case ActivityType.ActivityTypeCertificatesUpdate:
            {
                // Unlike the paused activities, a missing or unverifiable payload here is logged
                // and the command is skipped.
                if (args.ExtraData ==null || _dataEncryptor.VerifyAndDecryptData(args.ExtraData.Data, args.ExtraData.Signature, out var transmittedData) == false)
                {
                    _logger.LogWarning("Invalid response from Certificates Update Message. ActivityTypeListCertificatesResponse - [{Activity}]", args.ActivityToStart);
                    return;
                }
                
                var agentResponse = JsonSerializer.Deserialize<AgentPublicDetailsHeader>(transmittedData, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions)!;
                // The whole deserialized header is passed to certificate storage.
                _certificatesStorage.StoreCertificates(agentResponse);
                break;
            }
            
            default:
                // Unlisted activity types, including any the server adds later, are only logged,
                // and the loop goes on to the next command.
                _logger.LogWarning("Invalid response from server. Activity [{Activity}]", args.ActivityToStart);
                break;
        }
    }

    private void RequestCommand(ActivityType activityType, byte[]? extraData, string? correlationId, string? directoryName, bool logInfoMessages)
    {
        if (CommandRequestedEvent != null)
        {
            _logger.LogInformation("Starting Activity [{Activity}] CorrelationId [{CorrelationId}]", activityType, correlationId);
            // The event is invoked synchronously. An exception thrown by a subscriber propagates
            // through HandleCommand and ends Run.
            CommandRequestedEvent.Invoke(this, new CommandReceivedEventArgs
            {
                ActivityRequested = activityType,
                DirectoryName = directoryName,
                ExtraData = extraData,
                CommandCorrelationId = correlationId,
                LogInfoMessages = logInfoMessages,
            });
        }
    }
}
