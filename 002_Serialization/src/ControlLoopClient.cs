using System.Text.Json;
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Agent;
using Grpc.Core;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Driver.Rpc;
using WelbeRia.PowerSyncPro.GrpcClient;

namespace Serialization;

internal class ControlLoopClient : IAsyncSender
{
    private readonly AgentIdentity _agentState;
    private readonly ILogger _logger;
    private readonly CertificateManager _certificateProvider;
    private readonly AgentOptions _options;
    private readonly PasswordSyncHandler _passwordSyncHandler;
    private readonly IDuplexStreamHandler _streamHandler;


    public ControlLoopClient(ILoggerFactory loggerFactory, AgentIdentity agentState, CertificateManager certificateProvider, AgentOptions options,
        PasswordSyncHandler passwordSyncHandler, IDuplexStreamHandler streamHandler)
    {
        _logger = loggerFactory.CreateLogger("Control Loop");
        _agentState = agentState;
        _certificateProvider = certificateProvider;
        _options = options;
        _passwordSyncHandler = passwordSyncHandler;
        _streamHandler = streamHandler;
    }

    Task IAsyncSender.SendAsync(Requests.RequestMessage commandClientProxy, Responses.ResponseMessage logProxy,
        CancellationToken cancellationToken) => RunSyncLoopAsync(commandClientProxy, logProxy, cancellationToken);

    public async Task RunSyncLoopAsync(Requests.RequestMessage commandClientProxy, Responses.ResponseMessage logProxy,
        CancellationToken cancellationToken)
    {
        using var call = commandClientProxy.RemoteCommand(null, null, default);

        await RequestStreamIdleEvent(call.RequestStream);

        while ((await ReadInitialData(call.ResponseStream, cancellationToken)) is { ShouldContinue: true } result)
        {
            if (result.MoreToCome)
            {
                continue;
            }
            await _streamHandler.StreamAsync(call, logProxy, cancellationToken);
            break;
        }
    }

    private async Task RequestStreamIdleEvent(IClientStreamWriter<PasswordRequest> requestStream)
    {
        var idleEvent = new PasswordRequest
        {
            Session = new RemoteAgentSession
            {
                AgentType = RemoteAgentType.PasswordAgent,
                ComputerName = _agentState.ComputerName,
                DomainName = _agentState.DomainName,
                AgentCertificate = _certificateProvider.SelfSignedCertificateBase64,
                AgentVersion = _options.Version,
                AgentId = _options.AgentId,
                PasswordServiceCertificates = { _agentState.DomainName }
            }
        };

        await requestStream.WriteAsync(idleEvent);
    }

    private record InitialDataResult(bool MoreToCome, bool ShouldContinue);

    private async Task<InitialDataResult> ReadInitialData(IAsyncStreamReader<PasswordResponse> responseStream,
        CancellationToken cancellationToken)
    {
        byte[] payload = null;
        var result = await responseStream.MoveNext(cancellationToken);
        if (!result)
        {
            return new InitialDataResult(MoreToCome: false, ShouldContinue: true);
        }

        var command = responseStream.Current;
        switch (command.CommandType)
        {
            case RemoteCommandType.Certificate:
                _logger.LogInformation("Got an updated certificate to use");
                if (command.Nonce is null || _certificateProvider.VerifyHmacBase64(command.Nonce.Nonce, command.Nonce.Digest, ref payload) is false)
                {
                    _logger.LogWarning($"Could not verify payload. Command was {command.CommandType}");
                    return new InitialDataResult(MoreToCome: false, ShouldContinue: true);
                }
                var commandPayload = JsonSerializer.Deserialize<AgentStatus>(payload, AgentJsonContracts.RemoteAgentSerilizationOptions);
                _certificateProvider.UpdatePasswordAgentCertificate(commandPayload.Certificate);
                return new InitialDataResult(MoreToCome: true, ShouldContinue: true);
            case RemoteCommandType.PasswordChangeSet:
                if (command.Nonce is null || _certificateProvider.VerifyHmacBase64(command.Nonce.Nonce, command.Nonce.Digest, ref payload) is false)
                {
                    _logger.LogWarning($"Could not verify payload. Command was {command.CommandType}");
                    return new InitialDataResult(MoreToCome: false, ShouldContinue: true);
                }
                var ppcs = JsonSerializer.Deserialize<AgentDetailsResponse>(payload, AgentJsonContracts.RemoteAgentSerilizationOptions);
                _passwordSyncHandler.QueuePasswordChanges(ppcs);
                return new InitialDataResult(MoreToCome: false, ShouldContinue: true);
            case RemoteCommandType.NotApproved:
                _logger.LogWarning("Password agent not yet approved. Waiting a minute before trying again.");
                await Task.Delay(TimeSpan.FromMinutes(1));
                return new InitialDataResult(MoreToCome: false, ShouldContinue: false);
            default:
                _logger.LogWarning($"Unknown command type received on agent. Command was {command.CommandType}");
                return new InitialDataResult(MoreToCome: false, ShouldContinue: true);
        }
    }
}
