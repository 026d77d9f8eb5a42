/*
 * Receives password-set commands from a remote service over a two-way gRPC stream, applies each
 * password to Active Directory, and answers every command with an encrypted, signed result. Run
 * opens a remote log stream, announces this agent with an initial request, then handles incoming
 * commands one at a time in a loop. Each command passes through three verification and decryption
 * layers: the outer request, the header, and the token, which is checked against the sending
 * agent's certificate. The token validator then gates the sync, and directory connection data is
 * loaded per target domain and cached in this instance.
 */
using WelbeRia.PowerSyncPro;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Export;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.PasswordSyncing;
using WelbeRia.PowerSyncPro.Serialization;
using WelbeRia.PowerSyncPro.SyncAgent;
using WelbeRia.PowerSyncPro.SyncAgent.Processors;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace ActiveDirectoryImport;

internal class RealTimePasswordSyncProcessor : IRealTimePasswordSyncProcessor
{
    /// <summary>
    /// Keyed by target domain, filled on first use through LoadDirectoryConnectionData, so each
    /// domain's details are loaded once per processor instance; no code here removes entries.
    /// </summary>
    private readonly Dictionary<string, DirectoryConnectionData> _directoryConnectionDataCache = new();

    private readonly IRealTimeActiveDirectoryPasswordSync _directoryPasswordSync;

    private readonly IAgentDataEncryptor _agentDataEncryptor;
    private readonly IAgentCertificatesStorage _agentCertificatesStorage;

    private readonly IAgent _agent;
    private readonly ILogger _logger;
    private readonly IDomainStorage _domainStorage;
    private readonly IPasswordTokenValidator _tokenValidator;

    public RealTimePasswordSyncProcessor(ILoggerFactory loggerFactory, IAgentDataEncryptor agentDataEncryptor, IAgent agent, IDomainStorage domainStorage, IRealTimeActiveDirectoryPasswordSync directoryPasswordSync, IAgentCertificatesStorage agentCertificatesStorage, IPasswordTokenValidator tokenValidator)
    {
        _logger = loggerFactory.CreateLogger(nameof(RealTimePasswordSyncProcessor));
        _agent = agent;
        _directoryPasswordSync = directoryPasswordSync;
        _agentDataEncryptor = agentDataEncryptor;
        _agentCertificatesStorage = agentCertificatesStorage;
        _domainStorage = domainStorage;
        _tokenValidator = tokenValidator;
    }

    /// <summary>
    /// Returns when the remote side ends the response stream; cancellation flows into every stream
    /// read and write.
    /// </summary>
    public async Task Run(RemotePasswordSyncService.RemotePasswordSyncServiceClient remote, RemoteJobLoggingProcess.RemoteJobLoggingProcessClient logClient, CancellationToken cancellationToken)
    {
        var loggingSink = new RemoteDriverLogger(_agentDataEncryptor, _agent);
        // The log stream is opened before the command stream so that failures while handling
        // commands can be reported remotely through the same sink.
        loggingSink.OpenLogStream(_logger, true, CreateAgentHeader(), logClient, cancellationToken);
        _directoryPasswordSync.SetUpStatusLogging(loggingSink);

        var initialRequest = new AgentActiveRequest
        {
            AgentType = RemoteAgentType.ReceiverAgent,
            ComputerName = _agent.ComputerName,
            DomainName = _agent.DomainName,
            Thumbprint = _agentDataEncryptor.ServerThumbprint
        };

        using var syncPasswordsCommand = remote.PasswordSyncStream(cancellationToken: cancellationToken);

        // The initial request must go out before any response is read; it identifies this agent as
        // a receiver, with its computer, domain and thumbprint.
        await syncPasswordsCommand.RequestStream.WriteAsync(new PasswordSyncResultMessage { InitialRequest = initialRequest }, cancellationToken);

        while (await syncPasswordsCommand.ResponseStream.MoveNext(cancellationToken))
        {
            // Clears the previous command's identifiers so that log entries from a command whose
            // header cannot be read are not tagged with the last request's ids.
            loggingSink.PasswordRequestId = null;
            loggingSink.SenderAgentId = null;
            loggingSink.FallbackReceiverAgentId = null;

            var syncPasswordResponse = new SyncPasswordResponse();
            try
            {
                // Yields null when the signature check fails.
                var syncRequest = DecryptAndVerifyRequest(syncPasswordsCommand.ResponseStream.Current);

                var passwordSetHeader = DecryptAndVerifyHeader(syncRequest);

                loggingSink.PasswordRequestId = passwordSetHeader?.RequestId;
                loggingSink.SenderAgentId = passwordSetHeader?.SenderAgentId;
                loggingSink.FallbackReceiverAgentId = passwordSetHeader?.ReceiverAgentId;

                // The header must be decrypted first because it names the sender agent whose
                // certificate verifies the token.
                var passwordToken = DecryptAndVerifyToken(syncRequest, passwordSetHeader);

                syncPasswordResponse.RequestId = passwordSetHeader?.RequestId;

                _logger.LogInformation("Password Sync Request {RequestId} - Sync Password", syncPasswordResponse.RequestId ?? string.Empty);

                syncPasswordResponse.SyncPasswordResult = TrySyncPassword(passwordSetHeader, passwordToken, loggingSink);

                _logger.LogInformation("Password Sync Request {RequestId} - Synching Password Result - End", syncPasswordResponse.RequestId ?? string.Empty);
            }
            catch (Exception e)
            {
                loggingSink.LogError($"[RealTimePasswordSyncProcessor.Run] PasswordSyncStream failed.", exception: e);
                // A reply is still sent after a failure, so the sender gets exactly one result per
                // command handled inside this block.
                syncPasswordResponse.SyncPasswordResult = SyncPasswordResult.GeneralFailure;
            }

            // The response is serialized to UTF-8 JSON, then encrypted and signed; the signature
            // comes back through the out parameter and travels beside the data.
            var encryptedResult = _agentDataEncryptor.EncryptAndSignDataAsByteString(JsonSerializer.SerializeToUtf8Bytes(syncPasswordResponse, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions), out var signature);

            // The correlation id is the request id, which stays null when the header could not be
            // decrypted.
            await syncPasswordsCommand.RequestStream.WriteAsync(new PasswordSyncResultMessage { EncryptedPayload = new EncyrptedDataEnvelope { CommandCorrelationId = syncPasswordResponse.RequestId, Data = encryptedResult, Signature = signature } }, cancellationToken);
        }
    }

    private RemoteAgentHeaderMessage CreateAgentHeader()
    {
        return new RemoteAgentHeaderMessage
        {
            AgentType = _agent.AgentType,
            ComputerName = _agent.ComputerName,
            Domain = _agent.DomainName,
            Thumbprint = _agentDataEncryptor.ServerThumbprint
        };
    }

    /// <summary>
    /// Success only when both header and token are present, the validator accepts them and the
    /// directory sync returns true; every other path yields GeneralFailure. For example, a valid
    /// header with a null token returns GeneralFailure without touching the directory.
    /// </summary>
    private SyncPasswordResult TrySyncPassword(PasswordSetHeader? passwordSetHeader, PasswordToken? token, IRealTimePasswordSyncLog syncLog)
    {
        if (passwordSetHeader is null || token is null)
        {
            return SyncPasswordResult.GeneralFailure;
        }

        if (_tokenValidator.VerifyRequest(passwordSetHeader, token, syncLog) is false)
        {
            return SyncPasswordResult.GeneralFailure;
        }

        // The first request for a domain triggers a load from domain storage; later requests for
        // that domain reuse the cached connection data.
        var directoryConnectionData = _directoryConnectionDataCache.GetOrAdd(passwordSetHeader.TargetDomain, LoadDirectoryConnectionData);

        var syncResult = _directoryPasswordSync.SyncPassword(passwordSetHeader, token, directoryConnectionData);

        return syncResult ? SyncPasswordResult.Success : SyncPasswordResult.GeneralFailure;
    }

    private SyncPasswordRequest? DecryptAndVerifyRequest(PasswordSyncCommand syncRequestData)
    {
        // Uses the encryptor's own keys with no certificate argument, unlike the token check
        // below.
        var isValid = _agentDataEncryptor.VerifyAndDecryptData(syncRequestData.EncryptedPayload.Data, syncRequestData.EncryptedPayload.Signature, out var plainRequest);

        if (isValid is false)
        {
            _logger.LogError("Microsoft.Agent: Received Data Could not be verified");
            return null;
        }

        return JsonSerializer.Deserialize<SyncPasswordRequest>(plainRequest, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);
    }

    private PasswordSetHeader? DecryptAndVerifyHeader(SyncPasswordRequest? request)
    {
        var isHeaderValid = _agentDataEncryptor.VerifyAndDecryptData(request.Header.Data, request.Header.Signature, out var plainHeaderData);

        if (isHeaderValid is false)
        {
            _logger.LogError("Microsoft.Agent: Password Header Data Could not be verified");
            return null;
        }
        return JsonSerializer.Deserialize<PasswordSetHeader>(plainHeaderData, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);
    }

    private PasswordToken? DecryptAndVerifyToken(SyncPasswordRequest? request, PasswordSetHeader? header)
    {
        if (header is null)
        {
            return null;
        }

        // The certificate is disposed when the method returns.
        using var propAgentCert = _agentCertificatesStorage.LoadCertificate(header.SenderAgentId);

        if (propAgentCert is null)
        {
            _logger.LogError("Could not retrieve the Agent certificate for Agent [{AgentId}]");
            return null;
        }

        // This overload verifies the token against the sender agent's certificate instead of the
        // default keys.
        var isTokenValid = _agentDataEncryptor.VerifyAndDecryptData(request.Token.Data, request.Token.Signature, propAgentCert, out var plainTokenData);
        if (isTokenValid is false)
        {
            _logger.LogError("Microsoft.Agent: Password Token Data Could not be verified");
            return null;
        }

        var token = JsonSerializer.Deserialize<PasswordToken>(plainTokenData, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);

        // The password is a second encrypted layer inside the token: base64 ciphertext is decoded,
        // decrypted with this agent's key, and read as UTF-8, so after this line the field holds
        // plain text.
        token.Password = Encoding.UTF8.GetString(_agentDataEncryptor.DecryptData(Convert.FromBase64String(token.Password)));
        return token;
    }

    private DirectoryConnectionData? LoadDirectoryConnectionData(string key)
    {
        // Returns null when the storage holds no details for the domain.
        var domainDetails = _domainStorage.LoadDomainDetails(key);

        return domainDetails?.ToConnectionData();
    }
}
