/*
 * Sends queued password header files to a server over one gRPC duplex stream and manages their
 * files on disk until each one is delivered or dropped. StreamAsync loops: DequeueProcessNext
 * takes a new path from the message queue first, or else a due path from the in-memory retry
 * queue, and ProcessFile sends it down one of two paths. An initial header is sent as
 * ProcessHeaders and gets back translated headers per receiver, which are written beside it and
 * then sent one by one as SyncPassword requests. Failures feed MarkFileAsRetry, which keeps a
 * per-file ".retry" counter on disk and picks a delay from DelaySchedule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Serialization;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace Serialization;

internal class PasswordProcessor : IDuplexStreamHandler
{
    /// <summary>
    /// Backoff steps indexed by retry count minus one: the first retry waits 1 minute, the eighth
    /// and every later retry waits 23 hours.
    /// </summary>
    private static readonly TimeSpan[] DelaySchedule =
    [
        TimeSpan.FromMinutes(1),
        TimeSpan.FromMinutes(5),
        TimeSpan.FromMinutes(15),
        TimeSpan.FromMinutes(30),
        TimeSpan.FromHours(1),
        TimeSpan.FromHours(4),
        TimeSpan.FromHours(8),
        TimeSpan.FromHours(23)
    ];

    /// <summary>
    /// Fixed wait used when the server asks to keep a header whose receivers are not all known yet;
    /// it does not touch the retry counter.
    /// </summary>
    private static readonly TimeSpan UnknownReceiverDelay = TimeSpan.FromHours(1);

    private readonly IMessageQueue _credentialsStore;
    private readonly IAgentDataEncryptor _cryptoService;
    private readonly ILogger _logger;
    private readonly IAgentNotifier _defaultLogger;
    private readonly IEntryResolver _entryResolver;

    /// <summary>
    /// One-shot flags so each queue-size message is logged once until the backlog drops back to 10
    /// or fewer.
    /// </summary>
    private bool _queueSizeWarningRaised;
    private bool _queueVerySizeWarningRaised;
    /// <summary>
    /// Header paths keyed by the Environment.TickCount64 value at which they become due; the
    /// smallest key dequeues first, so the earliest due file is always checked.
    /// </summary>
    private readonly PriorityQueue<string, long> _retryQueue = new();

    public PasswordProcessor(ILoggerFactory loggerFactory, IMessageQueue credentialsStore, IAgentDataEncryptor cryptoService, IAgentNotifier defaultLogger, IEntryResolver entryResolver)
    {
        _logger = loggerFactory.CreateLogger("PasswordProcessor");
        _credentialsStore = credentialsStore;
        _cryptoService = cryptoService;
        _defaultLogger = defaultLogger;
        _entryResolver = entryResolver;
    }

    public async Task StreamAsync(AsyncDuplexStreamingCall<PasswordSyncRequest, PasswordSyncControlMessage> grpcStream, RemoteJobLoggingProcess.RemoteJobLoggingProcessClient logClient, CancellationToken cancellationToken)
    {
        // Called once per stream before the loop starts, with the log client and cancellation
        // token.
        _defaultLogger.AuditLogError(_logger, logClient, cancellationToken);

        while (!cancellationToken.IsCancellationRequested)
        {
            // Handles one file per pass; both queues are owned by this loop, so no two files are
            // processed at the same time on the stream.
            if (DequeueProcessNext(out var headerFile))
            {
                try
                {
                    await ProcessFile(headerFile!, grpcStream, cancellationToken);
                }
                catch (Exception ex)
                {
                    _defaultLogger.Error($"Unexpected exception occured: {ex.Message}", string.Empty, ex);
                    // The file is put back for a later retry before the exception ends the loop
                    // and the stream, so it is not lost.
                    MarkFileAsRetry(headerFile!);
                    throw;
                }
            }
            else
            {
                // Idle polling; on cancellation this delay throws rather than letting the loop
                // exit quietly.
                await Task.Delay(50, cancellationToken);
            }
        }
    }

    public void Close()
    {
        // Registers RetryWithoutDelay with the store, so each path handed to it is queued for
        // retry at once without a delay log line.
        _credentialsStore.Subscribe(RetryWithoutDelay);
    }

    /// <summary>
    /// New work always wins over retries: the retry queue is only looked at when the message queue
    /// is empty.
    /// </summary>
    private bool DequeueProcessNext(out string? nextFile)
    {
        if (_credentialsStore.Queue.TryTake(out nextFile))
        {
            return true;
        }

        if (_retryQueue.TryDequeue(out nextFile, out var timeValue))
        {
            // Due when the stored tick value has been reached; for example, an entry stored at
            // tick 1,000 with a 60,000 ms delay is due from tick 61,000 on.
            if (timeValue <= Environment.TickCount64)
            {
                return true;
            }

            // add back
            _retryQueue.Enqueue(nextFile, timeValue);
            // Reached only when work is waiting but not yet due, so size warnings are checked
            // while the loop is idle.
            RaiseSizeWarnings();
        }

        return false;
    }

    private void RaiseSizeWarnings()
    {
        // Counts both fresh and delayed files. Above 50 only the higher flag is set, so a drop
        // from 60 to 30 still logs the lower-level message once.
        var totalSize = _credentialsStore.Queue.Count + _retryQueue.Count;
        if (totalSize > 50)
        {
            if (!_queueVerySizeWarningRaised)
            {
                _defaultLogger.Warn($"There are {totalSize} credentials in the queue to be sent", null);
                _queueVerySizeWarningRaised = true;
            }
        }
        else if (totalSize > 10)
        {
            if (!_queueSizeWarningRaised)
            {
                _defaultLogger.Error($"There are {totalSize} credentials in the queue to be sent", null, null);
                _queueSizeWarningRaised = true;
            }
        }
        else
        {
            // Back at 10 or fewer both flags reset, so a new backlog is reported again.
            _queueSizeWarningRaised = false;
            _queueVerySizeWarningRaised = false;
        }
    }

    private async Task ProcessFile(string headerFile, AsyncDuplexStreamingCall<PasswordSyncRequest, PasswordSyncControlMessage> grpcStream, CancellationToken cancellationToken)
    {
        // The header's directory holds all files for one request, which is why failures here
        // delete the whole directory.
        var tempDirectory = Path.GetDirectoryName(headerFile)!;

        if (HeaderFileHelper.IsInitialHeaderFile(headerFile))
        {
            // An initial header has to pass the resolver first; its USN, or 0 when none is given,
            // goes to the server with the header.
            var validation = _entryResolver.Resolve(headerFile, _defaultLogger);
            if (!validation.IsValid)
            {
                CleanUp(tempDirectory, recursiveDelete: true, logError: false);
                return;
            }

            await ProcessInitialHeaderFile(headerFile, validation.UsnToSend.GetValueOrDefault(), grpcStream, cancellationToken);
        }
        else if (_entryResolver.IsValid2(headerFile, _defaultLogger))
        {
            // Any other header is sent straight as a SyncPassword request using its receiver's
            // token file.
            await ProcessHeaderFile(headerFile, grpcStream, cancellationToken);
        }
        else
        {
            CleanUp(tempDirectory, recursiveDelete: true, logError: false);
        }
    }

    private void MarkFileAsRetry(string headerFile, bool ignoreDelay = false)
    {
        // The counter starts at 1 for a file with no ".retry" file. It is 0 only when ignoreDelay
        // is set and no counter file exists yet.
        var counter = GetAndUpdatRetryCount(headerFile, ignoreDelay);

        // Example: counter 3 picks index 2, 15 minutes; counter 12 is clamped to index 7, 23
        // hours; counter 0 gives no delay.
        var delay = counter == 0 ? TimeSpan.Zero : DelaySchedule[Math.Clamp((counter - 1), 0, DelaySchedule.Length - 1)];

        // ignoreDelay only skips this log line; a file that already has a counter still gets the
        // scheduled delay.
        if (!ignoreDelay)
        {
            _logger.LogInformation($"Retrying file {headerFile} in {delay}");
        }

        // The int cast holds because the longest step, 23 hours, is 82,800,000 ms.
        _retryQueue.Enqueue(headerFile, Environment.TickCount64 + (int)delay.TotalMilliseconds);
    }

    private void RetryUnkownReveiver(string headerFile)
    {
        _logger.LogInformation($"Retrying file {headerFile} in {UnknownReceiverDelay} as it is a recently created user.");
        _retryQueue.Enqueue(headerFile, Environment.TickCount64 + (int)UnknownReceiverDelay.TotalMilliseconds);
    }

    private int GetAndUpdatRetryCount(string headerFile, bool ignoreDelay)
    {
        int counter = 1;

        // The counter is kept on disk beside the header, so backoff carries over when the same
        // path is queued again.
        var counterFile = headerFile + ".retry";

        try
        {
            if (File.Exists(counterFile))
            {
                var fileContent = File.ReadAllText(counterFile);
                if (int.TryParse(fileContent, out var readValue))
                {
                    // Unreadable or non-numeric content leaves the counter at 1, which restarts
                    // the backoff.
                    counter = readValue + 1;
                }
            }
            else if (ignoreDelay)
            {
                // Returns before writing, so an immediate retry does not create a counter file.
                return 0;
            }
        }
        catch (Exception)
        {
        }

        try
        {
            // Write errors are ignored; the returned counter is still used for this delay.
            File.WriteAllText(counterFile, counter.ToString());
        }
        catch (Exception)
        {
        }

        return counter;
    }

    private void CleanUp(string directory, bool recursiveDelete = false, bool logError = false)
    {
        try
        {
            // A non-recursive delete fails on a non-empty directory, and that failure is only
            // logged when logError is set.
            Directory.Delete(directory, recursiveDelete);
        }
        catch (Exception ex)
        {
            if (logError)
            {
                _logger.LogWarning(ex, "Could not remove folder {0}", directory);
            }
        }
    }

    private (string, string) GetDirectoryAndRequestIdFromFile(string headerFile)
    {
        var tempDirectory = Path.GetDirectoryName(headerFile)!;

        // The request id is the directory name after its first '-': "x-ab-12" gives "ab-12", and a
        // name with no '-' is used whole.
        var requestId = Path.GetFileName(tempDirectory);
        var index = requestId.IndexOf('-');
        if (index >=0)
        {
            requestId = requestId.Substring(index + 1);
        }

        return (tempDirectory, requestId);
    }

    private (byte[] data, byte[] signature) ReadHeaderDataFromFile(string pathToheaderEnvelope)
    {
        // Both the payload and its ".sig" file must exist; a missing file throws to the caller.
        var headerData = File.ReadAllBytes(pathToheaderEnvelope);
        var headerSignature = File.ReadAllBytes(pathToheaderEnvelope + ".sig");

        return (headerData, headerSignature);
    }

    private PasswordSetHeaderVersion ReadHeaderJsonDataFromFile(string pathToheaderEnvelope)
    {
        // The header version is kept as JSON in a ".v" file next to the header.
        var headerJson = File.ReadAllBytes(pathToheaderEnvelope + ".v");
        return JsonSerializer.Deserialize<PasswordSetHeaderVersion>(headerJson, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions)!;
    }

    private async Task<T?> SendHeaderToServer<T>(string requestId, PasswordHeaderWithUsn unverifiedHeaderEnvelope, AsyncDuplexStreamingCall<PasswordSyncRequest, PasswordSyncControlMessage> grpcStream, CancellationToken cancellationToken)
        where T : class
    {
        // The whole envelope, header bytes, signature and USN, is serialized to JSON and then
        // encrypted and signed as one payload.
        var headersToTranslate = JsonSerializer.SerializeToUtf8Bytes(unverifiedHeaderEnvelope, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);

        var encryptedMessage = _cryptoService.EncryptAndSignData(headersToTranslate, out var headerSignature);

        // sending to the server
        var response = await SendToServer<T>(PasswordSyncActivityType.ProcessHeaders, requestId, encryptedMessage, headerSignature, grpcStream, cancellationToken);
        return response;
    }

    private async Task<T?> SendToServer<T>(PasswordSyncActivityType requestType, string requestId, byte[] data, byte[] signature, AsyncDuplexStreamingCall<PasswordSyncRequest, PasswordSyncControlMessage> grpcStream, CancellationToken cancellationToken)
        where T : class
    {
        // One request is written and the next response read, so the stream relies on strict
        // request/response order with one request in flight.
        await grpcStream.RequestStream.WriteAsync(new PasswordSyncRequest
        {
            RequestType = requestType,
            EncryptedPayload = new EncyrptedDataEnvelope
            {
                CommandCorrelationId = requestId,
                Data = ByteString.CopyFrom(data),
                Signature = ByteString.CopyFrom(signature)
            }
        });

        // The end of the response stream, a response of another type, or a failed decryption or
        // verification each give null; callers treat null as "retry later".
        var responseAvailable = await grpcStream.ResponseStream.MoveNext(cancellationToken);
        if (!responseAvailable)
        {
            _defaultLogger.Warn($"Did not receive a response for {requestType} request.", requestId);
            return null;
        }

        var response = grpcStream.ResponseStream.Current;
        if (response.CommandType != requestType)
        {
            _defaultLogger.Warn($"Did not receive the right response type for request. Expected {requestType}, got {response.CommandType}.", requestId);
            return null;
        }

        if (!_cryptoService.VerifyAndDecryptData(response.EncryptedPayload.Data, response.EncryptedPayload.Signature, out var plainDecrypted))
        {
            _defaultLogger.Warn($"Could not decrypt or verify message from server for {requestType} request.", requestId);
            return null;
        }

        return JsonSerializer.Deserialize<T>(plainDecrypted, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);
    }

    private void HandleUnsuccessfulProcessing(string headerFile, TranslateHeaderResponse response, int totalAgents, int missingAgents)
    {
        // Failed results are logged as errors. For any other result the Guid.Empty group is
        // reported as the PSP server. Example: three receiver groups with one being Guid.Empty
        // logs "Has 2 agents to send to, as well as the PSP server."
        if (response.Result == TranslateHeaderResult.UsnDoesNotMatch)
        {
            _logger.LogError("Processing initial header file: {file} failed, USN does not match", headerFile);
        }
        else if (response.Result == TranslateHeaderResult.TimeIsDrifting)
        {
            _logger.LogError("Processing initial header file: {file} failed, current machine time is drifting.", headerFile);
        }
        else
        {
            _logger.LogInformation("Processing initial header file: {file}. Has {count} agents to send to, {serverCount} PSP server.",
                headerFile,
                totalAgents - missingAgents,
                missingAgents == 1 ? "as well as the" : "but not the");
        }
    }

    private async Task ProcessInitialHeaderFile(string headerFile, long usn, AsyncDuplexStreamingCall<PasswordSyncRequest, PasswordSyncControlMessage> grpcStream, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Processing initial header file: {0}", headerFile);
        var (tempDirectory, requestId) = GetDirectoryAndRequestIdFromFile(headerFile);

        if (!File.Exists(headerFile))
        {
            // Deleting the directory here drops every file of the request, since it cannot be sent
            // without its initial header.
            _logger.LogWarning($"File {headerFile} does not exist");
            CleanUp(tempDirectory, recursiveDelete: true, logError: false);
            return;
        }

        var (headerData, headerSignature) = ReadHeaderDataFromFile(headerFile);

        var unverifiedHeaderEnvelope = new PasswordHeaderWithUsn
        {
            HeaderData = headerData,
            HeaderSignature = headerSignature,
            Usn = usn,
        };

        var response = await SendHeaderToServer<TranslateHeaderResponse>(requestId, unverifiedHeaderEnvelope, grpcStream, cancellationToken);

        if (response is null)
        {
            // logging already handled
            MarkFileAsRetry(headerFile);
            return;
        }

        // Groups the translated headers by receiver, since the server may return more than one per
        // agent.
        var translatedHeadersLookup = response.TranslatedHeaders.ToLookup(x => x.ReceiverAgentId);
        HandleUnsuccessfulProcessing(headerFile, response, translatedHeadersLookup.Count, translatedHeadersLookup.Contains(Guid.Empty) ? 1 : 0);
        // a header that only contains this agents details
        if (response.TranslatedHeaders.Count == 0)
        {
            if (response.ShouldKeepHeader)
            {
                // The server asked to keep the header: retry after the fixed delay with no new
                // files written.
                RetryUnkownReveiver(headerFile);
            }
            else
            {
                CleanUp(tempDirectory, recursiveDelete: true, logError: true);
            }

            return;
        }

        // existing files
        var files = Directory.GetFiles(Path.GetDirectoryName(headerFile)!);

        // if we should not keep the header, delete files that we don't have response for
        if (!response.ShouldKeepHeader)
        {
            // Only bare token files have a name that parses as a GUID; "guid.0.header" does not.
            // Tokens with no translated header are removed along with their sig, ".v" and ".retry"
            // files.
            foreach (var receivedFile in files)
            {
                if (Guid.TryParse(Path.GetFileName(receivedFile), out var guid))
                {
                    if (!response.TranslatedHeaders.Any(h => h.ReceiverAgentId == guid))
                    {
                        CleanUpProcessedFiles(receivedFile, null, tempDirectory, requestId);
                    }
                }
            }
        }

        // first save the files
        if (!WriteTranslatedHeadersToDisk(tempDirectory, requestId, translatedHeadersLookup, response.ShouldKeepHeader))
        {
            // Files written before the failure stay and are overwritten on the next attempt, since
            // paths depend only on receiver and index.
            MarkFileAsRetry(headerFile);
            return;
        }

        // Decides whether the initial header must stay before sending. The translated headers are
        // sent whatever is decided.
        PrepareDirectoryWithTranslatedHeaders(headerFile, response.ShouldKeepHeader, tempDirectory);
        await SendTranslatedHeadersToServer(translatedHeadersLookup, tempDirectory, requestId, grpcStream, cancellationToken);
    }

    private void PrepareDirectoryWithTranslatedHeaders(string headerFile, bool includeExisting, string tempDirectory)
    {
        if (includeExisting)
        {
            var files = Directory.GetFiles(tempDirectory);
            var hasPendingReceivers = false;
            foreach (var tokenFile in files)
            {
                if (Guid.TryParse(Path.GetFileName(tokenFile), out _))
                {
                    // A token file counts as served once any file starting with its path ends with
                    // ".header", such as "guid.0.header".
                    if (!files.Any(f => f.StartsWith(tokenFile, StringComparison.OrdinalIgnoreCase) && f.EndsWith(".header")))
                    {
                        hasPendingReceivers = true;
                    }
                }
            }

            includeExisting = hasPendingReceivers;
        }

        if (includeExisting)
        {
            // Some receivers still lack a translated header, so the initial header is kept and
            // translated again after the fixed delay.
            RetryUnkownReveiver(headerFile);
            return;
        }

        // remove the files that were processed
        File.Delete(headerFile);
        File.Delete(headerFile + ".sig");
        File.Delete(Path.Combine(tempDirectory, ".dat"));

        // remove retry file if it exists
        if (File.Exists(headerFile + ".retry"))
        {
            File.Delete(headerFile + ".retry");
        }
    }

    private (string, string, string) GetHeaderPaths(string tempDirectory, Guid user, int? fileCounter = null)
    {
        // Example: receiver g with counter 1 gives "g.1.header", "g.1.header.sig" and
        // "g.1.header.v". A counter of 0 still adds ".0".
        var filePath = Path.Combine(tempDirectory, user.ToString());
        if (fileCounter is not null)
        {
            // used the case of multiple tranlsation responses for one agent
            filePath = $"{filePath}.{fileCounter}";
        }

        filePath = $"{filePath}.header";
        var sigFile = filePath + ".sig";
        var jsonPath = filePath + ".v";
        return (filePath, sigFile, jsonPath);
    }

    private bool WriteTranslatedHeadersToDisk(
        string tempDirectory,
        string requestId,
        ILookup<Guid, TranslatedPasswordHeader> translatedPasswordHeaders,
        bool includeExisting)
    {
        foreach (var translatedPasswordHeader in translatedPasswordHeaders)
        {
            // The index restarts per receiver and only advances on a written entry, matching the
            // 0-based indices that SendTranslatedHeadersToServer recomputes.
            var counter = 0;
            foreach (var translated in translatedPasswordHeader)
            {
                try
                {
                    var (filePath, sigFile, jsonPath) = GetHeaderPaths(tempDirectory, translatedPasswordHeader.Key, counter);

                    var currentFilePath = Path.Combine(tempDirectory, translatedPasswordHeader.Key.ToString());
                    // Without the receiver's token file a header could not be sent later, so the
                    // whole group is skipped; its later paths then do not exist and
                    // ProcessHeaderFile returns at once for them.
                    if (!File.Exists(currentFilePath))
                    {
                        if (!includeExisting)
                        {
                            _defaultLogger.Error($"This agent has not yet received the details about the agent, or it has already been processed: {translatedPasswordHeader.Key}", requestId, null);
                        }

                        continue;
                    }

                    counter++;
                    File.WriteAllBytes(filePath, translated.Header.Data);
                    File.WriteAllBytes(sigFile, translated.Header.Signature);
                    File.WriteAllBytes(jsonPath, JsonSerializer.SerializeToUtf8Bytes(translated.HeaderVersion, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions));
                }
                catch (Exception exc)
                {
                    _defaultLogger.Warn($"Could not write translated header to disk for agent {translatedPasswordHeader.Key}: {exc.Message}", requestId);
                    // One failed write stops the whole batch so the caller retries the initial
                    // header.
                    return false;
                }
            }
        }

        return true;
    }

    private async Task SendTranslatedHeadersToServer(ILookup<Guid, TranslatedPasswordHeader> translatedPasswordHeaders, string tempDirectory, string requestId, AsyncDuplexStreamingCall<PasswordSyncRequest, PasswordSyncControlMessage> grpcStream, CancellationToken cancellationToken)
    {
        foreach (var translated in translatedPasswordHeaders)
        {
            var counter = 0;
            foreach (var file in translated)
            {
                // The paths are rebuilt from the same receiver and index used when writing, rather
                // than passed from WriteTranslatedHeadersToDisk.
                var (filePath, sigFile, jsonPath) = GetHeaderPaths(tempDirectory, file.ReceiverAgentId, counter++);

                try
                {
                    await ProcessHeaderFile(filePath, grpcStream, cancellationToken);
                }
                catch (Exception exc)
                {
                    // Errors are logged per header so one failure does not stop the other
                    // receivers; nothing is queued for retry in this case.
                    _logger.LogWarning(exc, "Request Id: {requestId}. Error while processing file {file}", requestId, filePath);
                }
            }
        }
    }

    private void CleanUpProcessedFiles(string file, string? tokenFile, string tempDirectory, string requestId)
    {
        try
        {
            // The token is deleted only when the caller passes it, once its last header is done;
            // several headers share one token.
            if (tokenFile != null)
            {
                File.Delete(tokenFile);
                File.Delete(tokenFile + ".sig");
            }

            var retryFile = file + ".retry";
            if (File.Exists(retryFile))
            {
                File.Delete(retryFile);
            }

            var versionFile = file + ".v";
            if (File.Exists(versionFile))
            {
                File.Delete(versionFile);
            }

            File.Delete(file);
            File.Delete(file + ".sig");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Request Id: {requestId}. Could not remove files from disk", requestId);
        }

        try
        {
            // Non-recursive, so the request directory only goes once every file in it is gone;
            // failures are ignored.
            Directory.Delete(tempDirectory);
        }
        catch (Exception)
        {
        }
    }

    private async Task ProcessHeaderFile(string file, AsyncDuplexStreamingCall<PasswordSyncRequest, PasswordSyncControlMessage> grpcStream, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Processing header file: {file}", file);

        if (!File.Exists(file))
        {
            // Returns quietly because a header may already have been sent and deleted by an
            // earlier pass.
            return;
        }

        var (tempDirectory, requestId) = GetDirectoryAndRequestIdFromFile(file);

        var nameWithOutExtension = Path.GetFileNameWithoutExtension(file);
        // Takes the receiver GUID from the name: "g.1.header" loses ".header" and then everything
        // after the first '.', leaving "g".
        var userId = nameWithOutExtension.Split('.')[0];
        if (!Guid.TryParse(userId, out var agentGuid))
        {
            _defaultLogger.Warn($"Could not parse agent GUID from file {file}", requestId);
            return;
        }

        // Counts this receiver's headers still on disk. Example: with "g.0.header" and
        // "g.1.header" the first success keeps the token; when the second is sent only one is
        // left, so the token goes too.
        var multipleHeaders = Directory.EnumerateFiles(tempDirectory, $"{userId.ToString()}*.header", SearchOption.TopDirectoryOnly).Count();
        var onlyHeader = multipleHeaders == 1;

        var tokenFile = Path.Combine(tempDirectory, userId);

        // The token file is named by the receiver GUID alone; it and its ".sig" must exist or this
        // throws to the caller.
        var (receivingToken, receivingTokenSignature) = ReadHeaderDataFromFile(tokenFile);
        var (headerData, headerSignature) = ReadHeaderDataFromFile(file);

        // Receiver token, header and version are packed into one request, then serialized,
        // encrypted and signed as a single payload.
        var request = new SyncPasswordRequest
        {
            Header = new DataWithSignature
            {
                Data = headerData,
                Signature = headerSignature,
            },
            Token = new DataWithSignature
            {
                Data = receivingToken,
                Signature = receivingTokenSignature,
            },
            Recipient = agentGuid,
            RequestId = requestId,
            HeaderVersion = ReadHeaderJsonDataFromFile(file)
        };

        var data = JsonSerializer.SerializeToUtf8Bytes(request, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);
        var encrypted = _cryptoService.EncryptAndSignData(data, out var signature);

        var response = await SendToServer<SyncPasswordResponse>(PasswordSyncActivityType.SyncPassword, requestId, encrypted, signature, grpcStream, cancellationToken);
        if (response is null)
        {
            // already logged
            MarkFileAsRetry(file);
            return;
        }

        if (response.SyncPasswordResult == SyncPasswordResult.Success)
        {
            _logger.LogInformation("Request Id: {requestId}. Password synced successfully", requestId);
            CleanUpProcessedFiles(file, onlyHeader ? tokenFile : null, tempDirectory, requestId);
        }
        else if (response.SyncPasswordResult == SyncPasswordResult.NewerPasswordSynced)
        {
            _defaultLogger.Info("A newer password has already been synced", requestId);
            // A newer password already on the server makes this header obsolete, so it is cleaned
            // up the same way as a success.
            CleanUpProcessedFiles(file, onlyHeader ? tokenFile : null, tempDirectory, requestId);
        }
        else
        {
            _logger.LogInformation("Request Id: {requestId}. Password did not sync: {response}", requestId, response.SyncPasswordResult);
            // Any other result raises this header's retry counter and waits per DelaySchedule.
            MarkFileAsRetry(file);
        }
    }

    private void RetryWithoutDelay(string headerFile)
    {
        // Uses the existing counter if there is one; otherwise the file is due at once and no
        // counter file is written.
        MarkFileAsRetry(headerFile, true);
    }
}
