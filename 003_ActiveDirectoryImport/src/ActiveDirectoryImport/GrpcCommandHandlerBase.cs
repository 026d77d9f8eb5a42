using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Serialization;
using WelbeRia.PowerSyncPro.SyncAgent;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Model;
using Google.Protobuf;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;
using static WelbeRia.PowerSyncPro.Driver.Data.RemoteJobLoggingProcess;

namespace ActiveDirectoryImport;

/// <summary>
/// Base command process class
/// </summary>
/// <typeparam name="TGrpcClient">The type of the t grpc client.</typeparam>
/// <typeparam name="TGrpcServiceClient">The type of the t grpc service client.</typeparam>
internal abstract class GrpcCommandHandlerBase<TGrpcClient, TGrpcServiceClient> : ICommandHandler<TGrpcClient, TGrpcServiceClient>
where TGrpcClient : Grpc.Core.ClientBase<TGrpcClient>
where TGrpcServiceClient : class
{
    /// <summary>
    /// The encryptor both seals outgoing payloads and supplies the server thumbprint that goes into
    /// every header.
    /// </summary>
    private readonly IAgentDataEncryptor agentDataEncryptor;
    private readonly IAgent localAgent;
    private readonly IDomainStorage domainStorage;

    /// <summary>The logger.</summary>
    protected readonly ILogger logger;

    /// <summary>Initializes a new instance of the <see cref="GrpcCommandHandlerBase{TGrpcClient, TGrpcServiceClient}" /> class.</summary>
    /// <param name="commandProcessName">The command process name.</param>
    /// <param name="agentDataEncryptor">The agent encryptor.</param>
    /// <param name="localAgent">Details of the agent running on the worker machine.</param>
    /// <param name="domainStorage">The domain storage.</param>
    protected GrpcCommandHandlerBase(string commandProcessName, ILoggerFactory loggerFactory, IAgentDataEncryptor agentDataEncryptor, IAgent localAgent, IDomainStorage domainStorage)
    {
        this.agentDataEncryptor = agentDataEncryptor;
        logger = loggerFactory.CreateLogger(commandProcessName);
        this.localAgent = localAgent;
        this.domainStorage = domainStorage;
    }

    protected abstract void SendImportObjects(TGrpcClient client);

    /// <summary>
    /// Captured per command in HandleCommand and stamped into the header and every envelope, so it
    /// must be set before either is built.
    /// </summary>
    protected string commandCorrelationId = string.Empty;

    /// <summary>
    /// Set only by the overload that takes a service client; the shorter HandleCommand overload
    /// leaves any earlier value in place.
    /// </summary>
    protected TGrpcServiceClient? command;

    protected CancellationToken cancellationToken;

    protected DirectoryConnectionData? directoryConnection;

    protected RemoteAgentHeaderMessage? headerMessage;

    /// <summary>The class that will log progress to the SyncCnosole.</summary>
    private RemoteDriverLogger syncAgentLogger = null!;

    /// <summary>Gets the sync agent logger.</summary>
    /// <value>The sync agent logger.</value>
    protected RemoteDriverLogger SyncAgentLogger
    {
        get => syncAgentLogger;
        private set
        {
            syncAgentLogger = value;
        }
    }

    /// <summary>Processes the command.</summary>
    /// <param name="command">The command.</param>
    /// <param name="client">The client.</param>
    /// <param name="logClient">The log client.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public void HandleCommand(WelbeRia.PowerSyncPro.SyncAgent.CommandReceivedEventArgs command, TGrpcClient client, RemoteJobLoggingProcessClient logClient, CancellationToken cancellationToken)
    {
        try
        {
            // capture the variable passed
            this.cancellationToken = cancellationToken;
            // Must come before CreateRemoteAgentHeader, which copies commandCorrelationId into the
            // header.
            commandCorrelationId = command.CommandCorrelationId;

            // Null when no domain detail is stored for the directory name; derived classes receive
            // that null and handle it themselves.
            directoryConnection = LoadDomainDetails(command.DirectoryName);

            // Set up the header for future requests
            headerMessage = CreateRemoteAgentHeader();

            // If anything above throws, SyncAgentLogger is still unset, so the catch and finally
            // blocks reach it while it is null.
            SyncAgentLogger = new RemoteDriverLogger(agentDataEncryptor, localAgent);
            SyncAgentLogger.OpenLogStream(logger, command.LogInfoMessages, headerMessage, logClient, cancellationToken);

            SyncAgentLogger.LogInfo($"Directory Sync - {command.ActivityRequested} - {command.DirectoryName}");

            // Errors from sending are caught below and reported to the job log, not rethrown, so
            // the caller does not see the failure.
            SendImportObjects(client);

            SyncAgentLogger.LogInfo($"{command.ActivityRequested} - completed");
        }
        catch (Exception error)
        {
            SyncAgentLogger.LogError($"{command.ActivityRequested} - error", string.Empty, error.Message, error);
        }
        finally
        {
            // Sent on success and failure alike so the central log can tell that this command's
            // output has ended.
            SyncAgentLogger.SendCorrelationMarker();
            SyncAgentLogger.Dispose();
        }
    }

    /// <summary>Processes the command.</summary>
    /// <param name="command">The command.</param>
    /// <param name="client">The client.</param>
    /// <param name="grpcClient">The grpc client.</param>
    /// <param name="logClient">The log client.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public void HandleCommand(WelbeRia.PowerSyncPro.SyncAgent.CommandReceivedEventArgs command, TGrpcClient client, TGrpcServiceClient grpcClient, RemoteJobLoggingProcessClient logClient, CancellationToken cancellationToken)
    {
        // Stored before delegating so SendImportObjects can use it during the run.
        this.command = grpcClient;
        HandleCommand(command, client, logClient, cancellationToken);
    }

    /// <summary>Loads the domain details.</summary>
    /// <param name="directoryName">Name of the directory.</param>
    /// <returns></returns>
    protected DirectoryConnectionData? LoadDomainDetails(string directoryName)
    {
        DomainDetail? domainDetail = domainStorage.LoadDomainDetails(directoryName);

        // A missing domain yields null rather than an exception.
        if (domainDetail == null)
            return default;

        return domainDetail.ToConnectionData();
    }

    /// <summary>Creates the remote agent header.</summary>
    /// <returns></returns>
    protected RemoteAgentHeaderMessage CreateRemoteAgentHeader()
    {
        return new RemoteAgentHeaderMessage() { ComputerName = localAgent.ComputerName, Domain = localAgent.DomainName, Thumbprint = agentDataEncryptor.ServerThumbprint, CommandCorrelationId = commandCorrelationId };
    }

    /// <summary>Encrypts the and sign payload.</summary>
    /// <typeparam name="TPayloader">The type of the t payloader.</typeparam>
    /// <param name="payload">The payload.</param>
    /// <returns></returns>
    protected EncyrptedDataEnvelope EncryptAndSignPayload<TPayloader>(TPayloader payload) where TPayloader : class
    {
        // The payload is serialized to UTF-8 JSON with the shared remote agent options, then
        // encrypted and signed; the receiver must deserialize with the same options.
        var data = agentDataEncryptor.EncryptAndSignDataAsByteString(JsonSerializer.SerializeToUtf8Bytes(payload, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions), out ByteString signature);
        return new EncyrptedDataEnvelope() { Data = data, Signature = signature, CommandCorrelationId = commandCorrelationId };
    }

    /// <summary>Verifies the and decrypt data envelope.</summary>
    /// <typeparam name="TResponse">The type of the t response.</typeparam>
    /// <param name="envelope">The envelope.</param>
    /// <returns></returns>
    protected TResponse? VerifyAndDecryptDataEnvelope<TResponse>(EncyrptedDataEnvelope envelope)
    {
        // An envelope with no data gives default instead of an error.
        if (envelope.Data == null)
            return default;

        // A failed signature check or failed decryption also gives default, so callers cannot tell
        // it apart from an empty envelope.
        if (agentDataEncryptor.VerifyAndDecryptData(envelope.Data, envelope.Signature, out byte[]? data))
            return JsonSerializer.Deserialize<TResponse>(data, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);

        return default;
    }

    /// <summary>Wraps the payload in an unsigned envelope.</summary>
    /// <typeparam name="TPayloader">The type of the t payloader.</typeparam>
    /// <param name="payload">The payload.</param>
    /// <returns></returns>
    protected EncyrptedDataEnvelope EncryptPayload<TPayloader>(TPayloader payload) where TPayloader : class
    {
        // Despite the envelope type, this data is plain JSON bytes with no encryption and no
        // signature field.
        var data = ByteString.CopyFrom(JsonSerializer.SerializeToUtf8Bytes(payload, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions));
        return new EncyrptedDataEnvelope() { Data = data, CommandCorrelationId = commandCorrelationId };
    }
}
