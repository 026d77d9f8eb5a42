/*
 * Runs the password agent's opening handshake on a duplex gRPC call, then hands the call to a
 * stream handler. It writes one AgentActiveRequest with the agent's identity, then reads control
 * messages one at a time. A new-certificate message stores the certificate and asks for another
 * message. Most other replies pass the open call on to the stream handler. A not-approved reply,
 * or a closed response stream, ends the method without streaming.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Agents;
using Grpc.Core;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Serialization;
using WelbeRia.PowerSyncPro.GrpcClient;

namespace Serialization;

internal class ControlLoopClient : IAsyncSender
{
    private readonly IAgent _agentState;
    private readonly ILogger _logger;
    private readonly IAgentDataEncryptor _certificateProvider;
    private readonly IAgentApi _options;
    private readonly IAgentCertificatesStorage _passwordSyncHandler;
    /// <summary>
    /// Takes over the open call once the handshake ends, with the same cancellation token and log
    /// client.
    /// </summary>
    private readonly IDuplexStreamHandler _streamHandler;


    public ControlLoopClient(ILoggerFactory loggerFactory, IAgent agentState, IAgentDataEncryptor certificateProvider, IAgentApi options,
        IAgentCertificatesStorage passwordSyncHandler, IDuplexStreamHandler streamHandler)
    {
        _logger = loggerFactory.CreateLogger("Control Loop");
        _agentState = agentState;
        _certificateProvider = certificateProvider;
        _options = options;
        _passwordSyncHandler = passwordSyncHandler;
        _streamHandler = streamHandler;
    }

    /// <summary>
    /// Forwards to RunSyncLoopAsync so the interface and direct callers share one path.
    /// </summary>
    Task IAsyncSender.SendAsync(RemotePasswordSyncService.RemotePasswordSyncServiceClient commandClientProxy, RemoteJobLoggingProcess.RemoteJobLoggingProcessClient logProxy,
        CancellationToken cancellationToken) => RunSyncLoopAsync(commandClientProxy, logProxy, cancellationToken);

    public async Task RunSyncLoopAsync(RemotePasswordSyncService.RemotePasswordSyncServiceClient commandClientProxy, RemoteJobLoggingProcess.RemoteJobLoggingProcessClient logProxy,
        CancellationToken cancellationToken)
    {
        // The using declaration disposes the call when this method returns, so the call ends once
        // StreamAsync completes or the loop exits.
        using var call = commandClientProxy.RemotePasswordStream(null, null, default);

        // The agent writes its identity first, before it reads any control message.
        await RequestStreamIdleEvent(call.RequestStream);

        // For example, AgentNewCertificate then AgentNotifySetterCerts: the first returns
        // MoreToCome true, so the loop reads again. The second returns false and true, so
        // streaming starts and the loop breaks.
        while ((await ReadInitialData(call.ResponseStream, cancellationToken)) is { ShouldContinue: true } result)
        {
            if (result.MoreToCome)
            {
                continue;
            }
            // Failed verification and unknown commands also land here, because they return
            // ShouldContinue true with MoreToCome false.
            await _streamHandler.StreamAsync(call, logProxy, cancellationToken);
            break;
        }
    }

    private async Task RequestStreamIdleEvent(IClientStreamWriter<PasswordSyncRequest> requestStream)
    {
        // Domains lists only the agent's own domain, the same value as DomainName.
        var idleEvent = new PasswordSyncRequest
        {
            InitialRequest = new AgentActiveRequest
            {
                AgentType = RemoteAgentType.PasswordAgent,
                ComputerName = _agentState.ComputerName,
                DomainName = _agentState.DomainName,
                Thumbprint = _certificateProvider.ServerThumbprint,
                Version = _options.Version,
                AgentId = _agentState.AgentId.ToString(),
                Domains = { _agentState.DomainName }
            }
        };

        await requestStream.WriteAsync(idleEvent);
    }

    /// <summary>
    /// ShouldContinue false stops the handshake loop. MoreToCome true makes it read another message
    /// before streaming.
    /// </summary>
    private record InitialDataResult(bool MoreToCome, bool ShouldContinue);

    private async Task<InitialDataResult> ReadInitialData(IAsyncStreamReader<PasswordSyncControlMessage> responseStream,
        CancellationToken cancellationToken)
    {
        byte[] payload = null;
        var result = await responseStream.MoveNext(cancellationToken);
        // MoveNext returns false when the server has closed its response stream.
        if (!result)
        {
            return new InitialDataResult(MoreToCome: false, ShouldContinue: false);
        }

        var command = responseStream.Current;
        switch (command.CommandType)
        {
            case PasswordSyncActivityType.AgentNewCertificate:
                _logger.LogInformation("Got an updated certificate to use");
                // The null check runs first, so EncryptedPayload.Data is read only when a payload
                // exists. The payload is deserialized only if verification succeeds.
                if (command.EncryptedPayload is null || _certificateProvider.VerifyAndDecryptData(command.EncryptedPayload.Data, command.EncryptedPayload.Signature, out payload) is false)
                {
                    _logger.LogWarning($"Could not verify payload. Command was {command.CommandType}");
                    return new InitialDataResult(MoreToCome: false, ShouldContinue: true);
                }
                var commandPayload = JsonSerializer.Deserialize<UpdatedCertificatePayload>(payload, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);
                _certificateProvider.StoreServerCertificate(commandPayload.Certificate);
                // MoreToCome true keeps the handshake going, so the next message can arrive under
                // the new certificate.
                return new InitialDataResult(MoreToCome: true, ShouldContinue: true);
            case PasswordSyncActivityType.AgentNotifySetterCerts:
                if (command.EncryptedPayload is null || _certificateProvider.VerifyAndDecryptData(command.EncryptedPayload.Data, command.EncryptedPayload.Signature, out payload) is false)
                {
                    _logger.LogWarning($"Could not verify payload. Command was {command.CommandType}");
                    return new InitialDataResult(MoreToCome: false, ShouldContinue: true);
                }
                var ppcs = JsonSerializer.Deserialize<AgentPublicDetailsHeader>(payload, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);
                _passwordSyncHandler.StoreCertificates(ppcs);
                // The certificates are stored, and the handshake then moves straight to streaming.
                return new InitialDataResult(MoreToCome: false, ShouldContinue: true);
            case PasswordSyncActivityType.NotApproved:
                _logger.LogWarning("Password agent not yet approved. Waiting a minute before trying again.");
                // After the one-minute wait this method returns without streaming, and it does not
                // retry by itself.
                await Task.Delay(TimeSpan.FromMinutes(1));
                return new InitialDataResult(MoreToCome: false, ShouldContinue: false);
            default:
                _logger.LogWarning($"Unknown command type received on agent. Command was {command.CommandType}");
                return new InitialDataResult(MoreToCome: false, ShouldContinue: true);
        }
    }
}
