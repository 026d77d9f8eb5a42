/*
 * Runs a SID history sync job over one bidirectional gRPC stream. SendImportObjects opens the
 * stream, writes an encrypted initialise request carrying the header, resolves the source domain
 * and connects the driver, then hands both halves of the stream to RunSidHistorySync. That loop
 * decrypts each item from the server, has the driver sync SID history from the source account to
 * the target account, and writes an encrypted, signed result back. It stops when the server sends
 * SendComplete or the stream ends, and every stream call blocks on its task.
 */
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Export;
using WelbeRia.PowerSyncPro.Driver.Data;
using static WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncProcess;
using WelbeRia.PowerSyncPro.SyncAgent;
using WelbeRia.PowerSyncPro.SyncAgent.Resources;
using Microsoft.Extensions.Logging;
using Grpc.Core;

namespace ActiveDirectoryImport;

    internal class SidHistorySyncRunner : GrpcCommandHandlerBase<SidHistorySyncProcessClient,
        SidHistorySyncRemoteData>, ISyncStreamHandler,
        ICommandHandler<SidHistorySyncProcessClient, SidHistorySyncRemoteData>
    {
        /// <summary>
        /// The driver is disposed in the outermost finally of SendImportObjects, whether the run
        /// completes, returns early or throws.
        /// </summary>
        private readonly IActiveDirectorySidHistoryDriverLocal _activeDirectorySidHistoryDriver;

        public SidHistorySyncRunner(
                                ILoggerFactory loggerFactory,
                                IAgentDataEncryptor dataEncryptor,
                                IAgent agent,
                                IDomainStorage domainStorage,
                                IActiveDirectorySidHistoryDriverLocal activeDirectorySidHistoryDriver)
            : base(SyncJobTypes.SidHistorySync, loggerFactory, dataEncryptor, agent, domainStorage)
        {
            _activeDirectorySidHistoryDriver = activeDirectorySidHistoryDriver;
        }


        protected override void SendImportObjects(SidHistorySyncProcessClient remoteClient)
        {

            // The outer try ensures the driver is disposed even if opening the stream throws.
            try
            {
                var stream = remoteClient.SidHistorySyncDataSend();

                try
                {

                    WaitForSyncJobCreation(stream.RequestStream, headerMessage);


                    var domainDetails =
                        LoadDomainDetails(command.SourceDirectoryName);

                    // A null lookup means no domain was found for the name; the exception leaves
                    // this method after both finally blocks dispose the stream and the driver.
                    if (domainDetails == null)
                    {
                        throw new Exception(AgentResource.MSG_FindDomainNameError +
                                            command.SourceDirectoryName);
                    }

                    _activeDirectorySidHistoryDriver.SetUpStatusLogging(SyncAgentLogger);


                    try
                    {
                        _activeDirectorySidHistoryDriver.InitialiseConnection(domainDetails, directoryConnection);
                    }
                    catch (Exception ex)
                    {
                        // A connection failure is logged and ends the run without an exception, so
                        // no results are sent; the finally blocks still dispose the stream and the
                        // driver.
                        SyncAgentLogger.LogError(AgentResource.MSG_DriverInitialiseConnectionError, string.Empty,
                            ex.Message, ex);
                        return;
                    }


                    //kick off the SID history sync
                    RunSidHistorySync(stream.RequestStream, stream.ResponseStream);
                }
                finally
                {
                    stream.Dispose();
                }
            }
            finally
            {
                _activeDirectorySidHistoryDriver.Dispose();
            }
        }


        //listen out for the sid history job from the server
        private void RunSidHistorySync(
            IClientStreamWriter<SidHistorySyncCreatedRequest> streamRequestStream,
            IAsyncStreamReader<SidHistorySyncResponse> streamResponseStream)
        {
            // MoveNext is waited on through Result; a false return means the server closed the
            // stream, and control falls through to the error log below.
            while (streamResponseStream.MoveNext(cancellationToken).Result)
            {
                // SendComplete is the only normal exit.
                if (streamResponseStream.Current.SendComplete)
                {
                    logger.LogInformation(AgentResource.MSG_SyncSidHistoryCompleted);
                    return;
                }

                // A verification or decryption failure is not caught here and aborts the whole
                // loop, unlike a driver failure.
                var currentSidHistorySyncData
                    = VerifyAndDecryptDataEnvelope<SidHistorySyncData>(streamResponseStream.Current.DataEnvelope);

                SidHistorySyncResult result;
                try
                {
                    result = _activeDirectorySidHistoryDriver.SyncSidHistory(
                        currentSidHistorySyncData.SourceSamAccountName,
                        currentSidHistorySyncData.TargetSamAccountName);
                }
                catch (Exception e)
                {
                    // A driver failure for one account becomes an unsuccessful result carrying the
                    // exception message, so the loop goes on to the next item.
                    SyncAgentLogger.LogError(AgentResource.MSG_DriverSyncUserSidHistoryError,
                        currentSidHistorySyncData.TargetSamAccountName, e.Message, e);
                    result = new SidHistorySyncResult { ErrorMessage = e.Message, WasSuccessful = false };
                }

                //send the result back up
                streamRequestStream.WriteAsync(new SidHistorySyncCreatedRequest
                {
                    DataEnvelope = EncryptAndSignPayload(result),
                    IsInitialise = false
                }, cancellationToken).Wait(cancellationToken);
            }

            // Reached only when the response stream ends without a SendComplete item.
            logger.LogError(AgentResource.MSG_ServerConnectionEndedUnexpectedly);
        }


        //send the initialise request carrying the header message to the server
        private void WaitForSyncJobCreation(
            IClientStreamWriter<SidHistorySyncCreatedRequest> streamRequestStream,
            RemoteAgentHeaderMessage header)
        {
            logger.LogInformation(ResourceStrings.GetString(4451) + header.CommandCorrelationId);

            // IsInitialise true marks the opening request; the header goes through EncryptPayload
            // rather than the EncryptAndSignPayload used for results, and the write blocks until
            // it finishes or is cancelled.
            streamRequestStream.WriteAsync(new SidHistorySyncCreatedRequest
            {
                DataEnvelope = EncryptPayload(header),
                IsInitialise = true
            }, cancellationToken).Wait(cancellationToken);
        }
    
}
