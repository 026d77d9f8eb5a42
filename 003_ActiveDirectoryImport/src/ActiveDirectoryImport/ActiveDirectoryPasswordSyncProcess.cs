/*
 * Runs one password sync session for an agent over a gRPC duplex stream. It first sends an
 * encrypted header, then looks up the source directory's connection details and opens the driver's
 * connection. After that it loops over incoming messages: each data envelope is verified and
 * decrypted, its password is synced through the driver, and an encrypted, signed success flag is
 * written back. The session ends when a SendComplete message arrives or the stream closes, and the
 * driver is disposed in either case.
 */
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Export;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.SyncAgent;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using static WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncProcess;

namespace ActiveDirectoryImport
{
    internal class ActiveDirectoryPasswordSyncProcess : GrpcCommandHandlerBase<PasswordSyncProcessClient, PasswordSyncRemoteData>, IPasswordSyncProcessHost, ICommandHandler<PasswordSyncProcessClient, PasswordSyncRemoteData>
    {
        /// <summary>
        /// Disposed in the finally block of every SendImportObjects call, including when setup
        /// fails or throws.
        /// </summary>
        private readonly IActiveDirectoryPasswordSyncDriverLocal passwordSyncDriver;

        public ActiveDirectoryPasswordSyncProcess(ILoggerFactory loggerFactory, IAgentDataEncryptor agentDataEncryptor, IAgent agent, IDomainStorage domainStorage, IActiveDirectoryPasswordSyncDriverLocal driver) : base(ResourceStrings.GetString(3562), loggerFactory, agentDataEncryptor, agent, domainStorage)
        {
            passwordSyncDriver = driver;
        }

        protected override void SendImportObjects(PasswordSyncProcessClient client)
        {
            try
            {
                using AsyncDuplexStreamingCall<PasswordSyncCreatedRequest, PasswordSyncResponse> call =
                    client.PasswordSyncDataSend();

                // The header goes out first, flagged IsInitialise, before any password data is
                // exchanged.
                SendHeader(call.RequestStream, headerMessage);
                // A null result throws, but the finally block still disposes the driver.
                var connectionData = LoadDomainDetails(command.SourceDirectoryName);
                if (connectionData == null)
                {
                    throw new Exception(ResourceStrings.GetString(3052) + command.SourceDirectoryName);
                }

                passwordSyncDriver.SetUpStatusLogging(SyncAgentLogger);
                // A false return ends the session quietly without reading any requests, and the
                // driver is still disposed.
                if (!passwordSyncDriver.InitialiseConnection(connectionData, directoryConnection))
                {
                    return;
                }

                ProcessPasswordSyncRequests(call.RequestStream, call.ResponseStream);
            }
            finally
            {
                passwordSyncDriver.Dispose();
            }
        }

        private void ProcessPasswordSyncRequests(IClientStreamWriter<PasswordSyncCreatedRequest> requestStream, IAsyncStreamReader<PasswordSyncResponse> responseStream)
        {
            // Blocks on each read through Result; the loop also ends when the remote side closes
            // the stream.
            while (responseStream.MoveNext(cancellationToken).Result)
            {
                // SendComplete is the normal way out and skips the error log below.
                if (responseStream.Current.SendComplete)
                {
                    logger.LogInformation(ResourceStrings.GetString(3175));
                    return;
                }

                var passwordSyncData = VerifyAndDecryptDataEnvelope<PasswordSyncData>(responseStream.Current.DataEnvelope);
                // Starts as false so that a thrown exception is reported as a failure instead of
                // ending the loop.
                var wasSuccessful = false;
                try
                {
                    wasSuccessful = passwordSyncDriver.SyncPassword(passwordSyncData.SourceObjectGuid, passwordSyncData.TargetObjectGuid,
                        passwordSyncData.TargetSamAccountName, passwordSyncData.SourceObjectName, passwordSyncData.TargetObjectName,passwordSyncData.PasswordLastSet);
                }
                catch (Exception ex)
                {
                    SyncAgentLogger.LogError(ResourceStrings.GetString(3220), passwordSyncData.TargetObjectName, ex.Message, ex);
                }

                PasswordSyncResult result = new PasswordSyncResult { WasSuccessful = wasSuccessful };
                // Exactly one result is sent per received item, and Wait makes it finish before
                // the next read.
                requestStream.WriteAsync(new PasswordSyncCreatedRequest
                    {
                        DataEnvelope = EncryptAndSignPayload(result),
                        IsInitialise = false
                    }, cancellationToken)
                    .Wait(cancellationToken);
            }

            // Reached only when the stream ends without a SendComplete message.
            logger.LogError(ResourceStrings.GetString(3305));
        }

        private void SendHeader(IClientStreamWriter<PasswordSyncCreatedRequest> requestStream, RemoteAgentHeaderMessage header)
        {
            logger.LogInformation(ResourceStrings.GetString(3461) + header.CommandCorrelationId);
            // The header uses EncryptPayload, while results use EncryptAndSignPayload.
            requestStream.WriteAsync(new PasswordSyncCreatedRequest
                {
                    DataEnvelope = EncryptPayload(header),
                    IsInitialise = true
                }, cancellationToken)
                .Wait(cancellationToken);
        }
    }
}
