/*
 * Mirrors log entries to a local ILogger and, over a gRPC client-streaming call, to a remote
 * logging service. OpenLogStream must run first: it stores the local logger, the info flag and the
 * header, opens the stream and writes the header as the first message. Each later log call writes
 * locally, then builds a message through SendLogMessage or SendPasswordSyncLogMessage.
 * EncryptEnvelope serializes, encrypts and signs that message, and the write blocks until it
 * completes. Send failures are logged locally and swallowed. SendCorrelationMarker writes an end
 * marker carrying the correlation id, and Dispose completes the request stream.
 */
using System;
using System.Linq;
using System.Threading;
using WelbeRia.PowerSyncPro;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Driver.Data.ExportCommand;
using WelbeRia.PowerSyncPro.Logging;
using WelbeRia.PowerSyncPro.Serialization;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace ActiveDirectoryImport
{
    /// <summary>
    /// Handles streaming logging directly to the master agent
    /// </summary>
    class RemoteDriverLogger : IDriverStatusLog,IRealTimePasswordSyncLog, IDisposable
    {
        /// <summary>
        /// Used by EncryptEnvelope for every log payload; the agent header is the one message sent
        /// without it.
        /// </summary>
        private readonly IAgentDataEncryptor dataEncryptor;
        /// <summary>
        /// Only read for its AgentId, which becomes the TargetAgentId of password sync messages.
        /// </summary>
        private readonly IAgent agent;

        /// <summary>
        /// Null until OpenLogStream creates it. Every write on it is awaited with Wait before the
        /// method returns, so writes go out one after another.
        /// </summary>
        private AsyncClientStreamingCall<RemoteLoggingMessage, RemoteLoggingCompleteResponse>
            loggingCall;

        /// <summary>
        /// Kept after OpenLogStream so EncryptEnvelope and SendCorrelationMarker can copy its
        /// CommandCorrelationId into later envelopes.
        /// </summary>
        private RemoteAgentHeaderMessage agentHeader;
        /// <summary>
        /// When false, SendLogMessage drops Info entries before they reach the stream, though they
        /// are still written locally; password sync entries ignore this flag.
        /// </summary>
        private bool sendInformation;

        private Microsoft.Extensions.Logging.ILogger logger;

        /// <summary>
        /// Becomes true only after the call is opened and the header is written; both send helpers
        /// return early while it is false.
        /// </summary>
        private bool isWorking = false;

        /// <summary>
        /// only used for passsync logging
        /// </summary>
        public string PasswordRequestId {get;set;}
        /// <summary>
        /// only used for passsync logging
        /// </summary>
        public Guid? SenderAgentId {get;set;}
        /// <summary>
        /// only used for passsync logging
        /// </summary>
        public Guid? FallbackReceiverAgentId {get;set;}
        
        /// <summary>
        /// Only stores dependencies; no stream exists until OpenLogStream is called.
        /// </summary>
        public RemoteDriverLogger(IAgentDataEncryptor encryptor, IAgent currentAgent)
        {
            dataEncryptor = encryptor;
            agent = currentAgent;
        }

        /// <summary>
        /// Must be called before any logging method, because the local logger is only set here and
        /// every log method uses it. If opening the call or writing the header throws, the error is
        /// logged locally and isWorking stays false. Later remote sends are then skipped while
        /// local logging keeps working.
        /// </summary>
        public void OpenLogStream(ILogger localLogger,
            bool logInformation,
            RemoteAgentHeaderMessage header,
            RemoteJobLoggingProcess.RemoteJobLoggingProcessClient client,
            CancellationToken cancellationToken)
        {
            // These are assigned before the try so the local logger and header are available even
            // when the connection fails.
            logger = localLogger;
            sendInformation = logInformation;
            agentHeader = header;
            try
            {
                // setup connection and agent header
                loggingCall = client.RemoteLogging(
                    headers: null,
                    deadline: null,
                    cancellationToken: cancellationToken);

                // The header has to be the first message on the stream; isWorking is set only
                // afterwards, so no log entry can be written ahead of it.
                SendAgentHeader(header);
                isWorking = true;
            }
            catch (Exception e)
            {
                isWorking = false;
                localLogger.LogError(e, "CreateConnectionAndSendAgentHeader Exception");
            }
        }

        /// <summary>
        /// Signals the end of the request stream and waits for that to finish. If completing
        /// throws, the call is disposed and the field cleared. When the stream was never opened,
        /// nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (loggingCall != null)
            {
                try
                {
                    loggingCall.RequestStream.CompleteAsync().Wait();
                }
                catch (Exception e)
                {
                    loggingCall.Dispose();
                    loggingCall = null;
                }
            }
        }

        /// <summary>
        /// The exception goes only to the local logger; the remote entry carries the message, the
        /// optional detail and name as the source object name.
        /// </summary>
        public void LogError(string message, string name = null, string messageDetail = null, Exception exception = null)
        {
            logger.LogError(exception, message);
            SendLogMessage(
                LogEntryType.Error,
                message,
                messageDetail: messageDetail,
                sourceObjectName: name);
        }

        /// <summary>
        /// An ExportObjectCommand maps SourceObjectName and MasterSourceObjectUid to the source
        /// fields and ObjectName and ObjectUid to the target fields; the positional order matches
        /// SendLogMessage's parameters.
        /// </summary>
        public void LogError(string message, ExportObjectCommand exportObjectCommand, string messageDetail,
            Exception exception)
        {
            logger.LogError(exception, message);
            SendLogMessage(
                LogEntryType.Error,
                message,
                exportObjectCommand.SourceObjectName,
                exportObjectCommand.MasterSourceObjectUid,
                exportObjectCommand.ObjectName,
                exportObjectCommand.ObjectUid,
                messageDetail);
        }

        /// <summary>
        /// exportObjectCommand must be non-null, since its properties are read directly.
        /// </summary>
        public void LogError(string message, ExportObjectCommand exportObjectCommand)
        {
            logger.LogError(message);

            SendLogMessage(
                LogEntryType.Error,
                message,
                sourceObjectName: exportObjectCommand.SourceObjectName,
                sourceObjectUid: exportObjectCommand.MasterSourceObjectUid,
                targetObjectName: exportObjectCommand.ObjectName,
                targetObjectUid: exportObjectCommand.ObjectUid
            );
        }

        public void LogError(string message, ExportObjectCommand exportObjectCommand, string messageDetail)
        {
            logger.LogError(message);

            SendLogMessage(
                LogEntryType.Error,
                message,
                sourceObjectName: exportObjectCommand.SourceObjectName,
                sourceObjectUid: exportObjectCommand.MasterSourceObjectUid,
                targetObjectName: exportObjectCommand.ObjectName,
                targetObjectUid: exportObjectCommand.ObjectUid,
                messageDetail: messageDetail
            );
        }

        /// <summary>
        /// Written locally at information level every time, but sent remotely only when
        /// sendInformation was true at OpenLogStream.
        /// </summary>
        public void LogInfo(string message, ExportObjectCommand exportObjectCommand, string messageDetail)
        {
            logger.LogInformation(message);
            SendLogMessage(
                LogEntryType.Info,
                message,
                exportObjectCommand.SourceObjectName,
                exportObjectCommand.MasterSourceObjectUid,
                exportObjectCommand.ObjectName,
                exportObjectCommand.ObjectUid,
                messageDetail);
        }

        public void LogInfo(string message, ExportObjectCommand exportObjectCommand)
        {
            logger.LogInformation(message);
            SendLogMessage(
                LogEntryType.Info,
                message,
                exportObjectCommand.SourceObjectName,
                exportObjectCommand.MasterSourceObjectUid,
                exportObjectCommand.ObjectName,
                exportObjectCommand.ObjectUid);
        }

        /// <summary>
        /// objectName fills the source object name; no target fields are sent.
        /// </summary>
        public void LogInfo(string message, string objectName = null, string messageDetail = null)
        {
            logger.LogInformation(message);
            SendLogMessage(
                LogEntryType.Info,
                message,
                objectName,
                messageDetail: messageDetail);
        }

        public void LogInfo(string message, string sourceObjectName, string sourceObjectGuid, string targetObjectName,
            string targetObjectGuid)
        {
            logger.LogInformation(message);
            SendLogMessage(
                LogEntryType.Info,
                message,
                sourceObjectName,
                sourceObjectGuid,
                targetObjectName,
                targetObjectGuid);
        }

        /// <summary>
        /// ex must be non-null, because its Message is read to become the remote detail text.
        /// </summary>
        public void LogOnlyWarning(string message, Exception ex)
        {
            logger.LogWarning(ex, message);
            SendLogMessage(LogEntryType.Warning, message, messageDetail: ex.Message);
        }

        /// <summary>
        /// Logged locally at information level but sent as LogEntryType.Skip, which the
        /// sendInformation filter does not drop.
        /// </summary>
        public void LogSkip(string message, ExportObjectCommand exportObjectCommand)
        {
            logger.LogInformation(message);
            SendLogMessage(
                LogEntryType.Skip,
                message,
                exportObjectCommand.SourceObjectName,
                exportObjectCommand.MasterSourceObjectUid,
                exportObjectCommand.ObjectName,
                exportObjectCommand.ObjectUid);
        }

        public void LogSkip(string message, string sourceObjectName, string sourceObjectGuid, string targetObjectName,
            string targetObjectGuid)
        {
            logger.LogInformation(message);
            SendLogMessage(
                LogEntryType.Skip,
                message,
                sourceObjectName,
                sourceObjectGuid,
                targetObjectName,
                targetObjectGuid);
        }

        public void LogWarning(string message, ExportObjectCommand exportObjectCommand, string messageDetail,
            Exception exception)
        {
            logger.LogWarning(exception, message);
            SendLogMessage(
                LogEntryType.Warning,
                message,
                exportObjectCommand.SourceObjectName,
                exportObjectCommand.MasterSourceObjectUid,
                exportObjectCommand.ObjectName,
                exportObjectCommand.ObjectUid,
                messageDetail);
        }

        public void LogWarning(string message, ExportObjectCommand exportObjectCommand)
        {
            logger.LogWarning(message);
            SendLogMessage(
                LogEntryType.Warning,
                message,
                exportObjectCommand.SourceObjectName,
                exportObjectCommand.MasterSourceObjectUid,
                exportObjectCommand.ObjectName,
                exportObjectCommand.ObjectUid);
        }

        public void LogWarning(string message, ExportObjectCommand exportObjectCommand, string messageDetail)
        {
            logger.LogWarning(message);
            SendLogMessage(
                LogEntryType.Warning,
                message,
                exportObjectCommand.SourceObjectName,
                exportObjectCommand.MasterSourceObjectUid,
                exportObjectCommand.ObjectName,
                exportObjectCommand.ObjectUid,
                messageDetail);
        }

        /// <summary>
        /// objectName fills the source object name; the remaining identifiers and detail are passed
        /// through in order.
        /// </summary>
        public void LogWarning(string message, string objectName, string sourceObjectGuid, string targetObjectName,
            string targetObjectGuid, string messageDetail, Exception exception)
        {
            logger.LogWarning(message);
            SendLogMessage(
                LogEntryType.Warning,
                message,
                objectName,
                sourceObjectGuid,
                targetObjectName,
                targetObjectGuid,
                messageDetail);
        }

        public void LogWarning(string message, string objectName, string messageDetail, Exception exception)
        {
            logger.LogWarning(exception, message);
            SendLogMessage(LogEntryType.Warning, message, objectName, messageDetail: messageDetail);
        }

        /// <summary>
        /// Shared path for job log entries. For example, with sendInformation false, LogInfo
        /// returns at the second check after its local write, while LogWarning passes both checks
        /// and is sent.
        /// </summary>
        private void SendLogMessage(
            LogEntryType logEntryType,
            string message,
            string sourceObjectName = null,
            string sourceObjectUid = null,
            string targetObjectName = null,
            string targetObjectUid = null,
            string messageDetail = null)
        {
            if (loggingCall == null || isWorking == false)
                return;
            if (logEntryType == LogEntryType.Info && sendInformation == false)
                return;

            try
            {
                // The timestamp is taken when the entry is built here, using the local clock and
                // offset.
                var logMessage = new LogMessage
                {
                    LogEntryType = logEntryType, Message = message,
                    MessageDetail = messageDetail, SourceObjectName = sourceObjectName,
                    SourceObjectUid = sourceObjectUid,TargetObjectName = targetObjectName, TargetObjectUid =  targetObjectUid,
                    DateTime = DateTimeOffset.Now
                };
                // Grpc.Core allows only one pending write per stream, and blocking on Wait keeps
                // callers from overlapping writes.
                loggingCall.RequestStream.WriteAsync(new RemoteLoggingMessage()
                {
                    DataEnvelope = EncryptEnvelope(logMessage),
                    MessageType = RemoteLoggingMessageType.LogMessage
                }).Wait();
            }
            catch (Exception e)
            {
                // Serialization, encryption or write failures are logged locally and swallowed, so
                // a broken stream does not make log calls throw.
                logger.LogError(e, "SendMessageErrors");
            }
        }

        /// <summary>
        /// Writes a LogEOF message whose envelope carries only the correlation id, with no data or
        /// signature. It checks only that the call exists, not isWorking. When OpenLogStream was
        /// never called, loggingCall is null, so agentHeader is never read. Failures are logged
        /// locally as a warning.
        /// </summary>
        public void SendCorrelationMarker()
        {
            try
            {
                loggingCall?.RequestStream.WriteAsync(
                    new RemoteLoggingMessage()
                    {
                        DataEnvelope = new EncyrptedDataEnvelope()
                        {
                            CommandCorrelationId = agentHeader.CommandCorrelationId
                        },
                        MessageType = RemoteLoggingMessageType.LogEOF
                    }).Wait();
            }
            catch (Exception e)
            {
               logger.LogWarning(e, "SendLogEOFErrors");
            }
        }

        /// <summary>
        /// The header is serialized to UTF-8 JSON with the remote agent options and sent as plain
        /// bytes, without encryption or signature, unlike log entries. Exceptions propagate to
        /// OpenLogStream's catch block.
        /// </summary>
        protected void SendAgentHeader(RemoteAgentHeaderMessage header)
        {
            var serializeToUtf8Bytes =
                ByteString.CopyFrom(
                    System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(header,
                        DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions));
            var agentHeaderMessage = new RemoteLoggingMessage()
            {
                DataEnvelope = new EncyrptedDataEnvelope() {Data = serializeToUtf8Bytes},
                MessageType = RemoteLoggingMessageType.AgentHeader
            };

            // add correlation ID to agent header
            if (header.CommandCorrelationId != null)
            {
                // The correlation id also sits on the envelope itself, next to its copy inside the
                // JSON data.
                agentHeaderMessage.DataEnvelope.CommandCorrelationId = header.CommandCorrelationId;
            }

            loggingCall.RequestStream.WriteAsync(agentHeaderMessage).Wait();
        }

        /// <summary>
        /// Serializes the payload to UTF-8 JSON with the same options as the header, then encrypts
        /// and signs it. The signature comes back through the out parameter and is stored beside
        /// the data. The stored header's correlation id is added when present, so encrypted
        /// messages carry the same id as the header.
        /// </summary>
        protected EncyrptedDataEnvelope EncryptEnvelope<T>(T payload)
            where T : class
        {
            var encryptedData = dataEncryptor.EncryptAndSignDataAsByteString(
                System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(payload,
                    DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions), out var signature);
            var agentHeaderMessage = new EncyrptedDataEnvelope()
            {
                Data = encryptedData,
                Signature = signature
            };
            if (agentHeader.CommandCorrelationId != null)
                agentHeaderMessage.CommandCorrelationId = agentHeader.CommandCorrelationId;
            return agentHeaderMessage;
        }

        /// <summary>
        /// Goes to the local logger only; nothing is sent remotely.
        /// </summary>
        public void LogErrorLocalOnly(string message, Exception ex)
        {
            logger.LogError(ex, message);
        }


        /// <summary>
        /// The local text joins message and detail with a space, so "Bind failed" and "timeout"
        /// become "Bind failed timeout", while the remote entry keeps them in separate fields.
        /// </summary>
        public void LogWarning(string message, string messageDetail)
        {
            logger.LogWarning(message + " " + messageDetail);
            SendLogMessage(LogEntryType.Warning, message, messageDetail: messageDetail);
        }

        /// <summary>
        /// Password sync counterpart of SendLogMessage; it has no sendInformation filter, so Info
        /// entries are always sent.
        /// </summary>
        private void SendPasswordSyncLogMessage(LogEntryType logEntryType, string message, string targetObjectName)
        {
            if (loggingCall == null || isWorking == false)
                return;
            
            try
            {
                // PasswordRequestId, SenderAgentId and FallbackReceiverAgentId are read at send
                // time, so callers must set them before logging.
                var logMessage = new PasswordSyncLogMessage()
                {
                    Type = logEntryType, Message = message,
                    Time = DateTimeOffset.Now,
                    // Target agent would be the agent which the request was sent to, but if the write failed an alternative agent might accept the request
                    TargetAgentId = agent.AgentId ?? FallbackReceiverAgentId,
                    CorrelationId = PasswordRequestId,
                    Username = targetObjectName,
                    SourceAgentId = SenderAgentId
                };
                loggingCall.RequestStream.WriteAsync(new RemoteLoggingMessage()
                {
                    DataEnvelope = EncryptEnvelope(logMessage),
                    MessageType = RemoteLoggingMessageType.PasswordSyncLogMessage
                }).Wait();
            }
            catch (Exception e)
            {
                logger.LogError(e, "SendMessageErrors");
            }
        }
        
        /// <summary>
        /// targetObjectGuid is sent in the Username field.
        /// </summary>
        public void LogError(string message, string targetObjectGuid, Exception ex)
        {
            logger.LogError(ex,message);
            SendPasswordSyncLogMessage(LogEntryType.Error, message, targetObjectGuid);
        }

        /// <summary>
        /// Sends no username; the correlation id of the remote entry comes from PasswordRequestId.
        /// </summary>
        public void LogError(string message, string requestId)
        {
            logger.LogError(message);
            SendPasswordSyncLogMessage(LogEntryType.Error, message, null);
        }

        public void LogInfo(string message, string targetObjectName)
        {
            logger.LogInformation(message);
            SendPasswordSyncLogMessage(LogEntryType.Info, message, targetObjectName);
        }

        /// <summary>
        /// The username is the account name when it is non-null, otherwise the object guid. The
        /// entry is sent with the Info type.
        /// </summary>
        public void LogSkip(string message, string targetObjectGuid, string targetSamAccountName)
        {
            logger.LogInformation(message);
            SendPasswordSyncLogMessage(LogEntryType.Info, message, targetSamAccountName ?? targetObjectGuid);
        }

        /// <summary>
        /// The exception reaches only the local logger; the remote entry has the message and target
        /// name.
        /// </summary>
        public void LogWarning(string message, string targetObjectName, Exception ex)
        {
            logger.LogWarning(ex, message);
            SendPasswordSyncLogMessage(LogEntryType.Warning, message, targetObjectName);
        }
    }
}
