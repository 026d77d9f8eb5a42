using System.Text.Json;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Logging;
using WelbeRia.PowerSyncPro.Serialization;

namespace Serialization;

/// <summary>
/// Streams the password agent's log entries to the server (RemoteJobLoggingProcess): first the agent header,
/// then each entry as an encrypted and signed PasswordSyncLogMessage carrying the request id.
/// </summary>
internal class RemoteAuditLogger : IAgentNotifier
{
    private readonly IAgentDataEncryptor _dataEncryptor;
    private readonly IAgent _agent;
    private readonly object _writeLock = new();
    private ILogger _logger;
    private AsyncClientStreamingCall<RemoteLoggingMessage, RemoteLoggingCompleteResponse>? _loggingCall;

    public RemoteAuditLogger(IAgentDataEncryptor dataEncryptor, IAgent agent, ILoggerFactory loggerFactory)
    {
        _dataEncryptor = dataEncryptor;
        _agent = agent;
        _logger = loggerFactory.CreateLogger("PasswordProcessor");
    }

    public void AuditLogError(ILogger logger, RemoteJobLoggingProcess.RemoteJobLoggingProcessClient logClient, CancellationToken cancellationToken)
    {
        _logger = logger;
        lock (_writeLock)
        {
            // A new session replaces the stream of the last one.
            _loggingCall?.Dispose();
            _loggingCall = null;
            try
            {
                var call = logClient.RemoteLogging(cancellationToken: cancellationToken);
                var header = new RemoteAgentHeaderMessage
                {
                    AgentType = _agent.AgentType,
                    ComputerName = _agent.ComputerName,
                    Domain = _agent.DomainName,
                    Thumbprint = _dataEncryptor.ServerThumbprint
                };
                call.RequestStream.WriteAsync(new RemoteLoggingMessage
                {
                    DataEnvelope = new EncyrptedDataEnvelope { Data = ByteString.CopyFrom(JsonSerializer.SerializeToUtf8Bytes(header, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions)) },
                    MessageType = RemoteLoggingMessageType.AgentHeader
                }).Wait(cancellationToken);
                _loggingCall = call;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Could not open the log stream to the server");
            }
        }
    }

    public void Error(string message, string? requestId, Exception? exception)
    {
        _logger.LogError(exception, "Request Id: {requestId}. {message}", requestId, message);
        Send(LogEntryType.Error, message, requestId);
    }

    public void Warn(string message, string? requestId)
    {
        _logger.LogWarning("Request Id: {requestId}. {message}", requestId, message);
        Send(LogEntryType.Warning, message, requestId);
    }

    public void Info(string message, string? requestId)
    {
        _logger.LogInformation("Request Id: {requestId}. {message}", requestId, message);
        Send(LogEntryType.Info, message, requestId);
    }

    public void LogError(string message, string requestId) => Error(message, requestId, null);

    public void Log(string message, string requestId, LogEntryType type)
    {
        switch (type)
        {
            case LogEntryType.Error:
                Error(message, requestId, null);
                break;
            case LogEntryType.Warning:
                Warn(message, requestId);
                break;
            default:
                Info(message, requestId);
                break;
        }
    }

    private void Send(LogEntryType type, string message, string? requestId)
    {
        lock (_writeLock)
        {
            if (_loggingCall is null)
            {
                return;
            }

            try
            {
                var entry = new PasswordSyncLogMessage
                {
                    SourceAgentId = _agent.AgentId,
                    CorrelationId = requestId,
                    Type = type,
                    Message = message,
                    Time = DateTimeOffset.Now
                };
                var data = _dataEncryptor.EncryptAndSignDataAsByteString(JsonSerializer.SerializeToUtf8Bytes(entry, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions), out var signature);
                var envelope = new EncyrptedDataEnvelope { Data = data, Signature = signature };
                if (requestId is not null)
                {
                    envelope.CommandCorrelationId = requestId;
                }
                _loggingCall.RequestStream.WriteAsync(new RemoteLoggingMessage
                {
                    DataEnvelope = envelope,
                    MessageType = RemoteLoggingMessageType.PasswordSyncLogMessage
                }).Wait();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Could not send the log entry to the server");
            }
        }
    }
}
