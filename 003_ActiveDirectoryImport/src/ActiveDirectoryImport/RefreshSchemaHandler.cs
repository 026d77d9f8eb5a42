/*
 * Streams an Active Directory schema refresh to the server over one client-streaming gRPC call: a
 * header message first, then one message per address book, one per attribute, and the directory
 * info last, before closing the stream and blocking for the server's single reply. It runs inside
 * the base class's HandleCommand, which fills headerMessage, directoryConnection, SyncAgentLogger
 * and cancellationToken before SendImportObjects is called, and which logs any exception thrown
 * here.
 */
using System;
using System.Collections.Generic;
using WelbeRia.PowerSyncPro;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory.RefreshSchema;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.SyncAgent;
using Google.Protobuf;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using DirectoryInfo = WelbeRia.PowerSyncPro.Driver.Data.DirectoryInfo;

namespace ActiveDirectoryImport
{
    /// <summary>Handles the refresh schema command.</summary>
    internal class RefreshSchemaHandler : GrpcCommandHandlerBase<RefreshSchemaProcess.RefreshSchemaProcessClient, object>, ICommandProcessor, ICommandHandler<RefreshSchemaProcess.RefreshSchemaProcessClient, object>, ITransient
    {
        /// <summary>
        /// Driver that reads the directory info, address books and attributes from the local
        /// directory.
        /// </summary>
        private readonly IActiveDirectoryRefreshSchemaDriverLocal activeDirectoryRefreshSchemaDriverLocal;

        /// <summary>Initializes a new instance of the <see cref="RefreshSchemaHandler" /> class.</summary>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <param name="activeDirectoryRefreshSchemaDriverLocal">The active directory refresh schema driver.</param>
        /// <param name="agentCommandProcessor">The agent encryptor.</param>
        /// <param name="localAgent">Details of the agent running on the worker machine.</param>
        /// <param name="domainStorage">The domain storage.</param>
        public RefreshSchemaHandler(ILoggerFactory loggerFactory, IActiveDirectoryRefreshSchemaDriverLocal activeDirectoryRefreshSchemaDriverLocal, IAgentDataEncryptor agentCommandProcessor, IAgent localAgent, IDomainStorage domainStorage) : base(ResourceStrings.GetString(3901), loggerFactory, agentCommandProcessor, localAgent, domainStorage)
        {
            this.activeDirectoryRefreshSchemaDriverLocal = activeDirectoryRefreshSchemaDriverLocal;
        }

        /// <summary>Processes the command.</summary>
        /// <param name="client">The client.</param>
        protected override void SendImportObjects(RefreshSchemaProcess.RefreshSchemaProcessClient client)
        {
            // Opens the client stream; the finally block below disposes it whether or not the
            // sends succeed.
            var send = client.SchemaDataSend();
            
            try
            {
                // The header must be the first message on the stream; it carries the correlation
                // id set by the base HandleCommand.
                SendHeaderInformation(send.RequestStream, headerMessage);
                // Status logging goes through the SyncAgentLogger that the base HandleCommand
                // opened before this call.
                activeDirectoryRefreshSchemaDriverLocal.SetUpStatusLogging(SyncAgentLogger);

                // directoryConnection is null when domain storage has no entry for the directory
                // name, and it is passed on unchanged.
                DirectoryInfo directoryInfo = activeDirectoryRefreshSchemaDriverLocal.GetDirectoryInfo(directoryConnection);
                // The same directoryInfo is reused for both the address book and the attribute
                // queries.
                IEnumerable<AddressBook> addressBooks = activeDirectoryRefreshSchemaDriverLocal.GetAddressBooks(directoryConnection, directoryInfo);
                IEnumerable<DirectoryAttributeDetail?> directoryAttributeDetails = activeDirectoryRefreshSchemaDriverLocal.GetAttributes(directoryConnection, directoryInfo);

                // Send order is address books, then attributes, then the directory info.
                SendAddressBooks(send.RequestStream, addressBooks);
                SendDirectoryAttributes(send.RequestStream, directoryAttributeDetails);
                SendDirectoryInfo(send.RequestStream, directoryInfo);

                // Ends the request side, which lets the server produce its response.
                send.RequestStream.CompleteAsync();
                // Blocks until the server replies; a failed call throws here and reaches the base
                // class's error logging.
                RefreshCompleteResponse response = send.ResponseAsync.Result;

                logger.LogInformation($"Refresh Schema Completed - Outcome: {response.Sucess}");
            }
            finally
            {
                send?.Dispose();
            }
        }

        /// <summary>
        /// Uses EncryptPayload, so the header is plain serialized JSON with no signature, unlike
        /// the signed messages that follow.
        /// </summary>
        private void SendHeaderInformation(Grpc.Core.IClientStreamWriter<RefreshSchemaCommand> send, RemoteAgentHeaderMessage header)
        {
            // Write the header
            send.WriteAsync(new RefreshSchemaCommand() { DataEnvelope = EncryptPayload(header), MessageType = SchemaRunnerMessageType.Header }, cancellationToken).Wait(cancellationToken);
        }
        private void SendDirectoryInfo(Grpc.Core.IClientStreamWriter<RefreshSchemaCommand> send, DirectoryInfo? directoryInfo)
        {
            // Each write is waited on before returning, so messages go out strictly one at a time.
            var sendDirecotrtyInfo = send.WriteAsync(new RefreshSchemaCommand() { DataEnvelope = EncryptAndSignPayload(directoryInfo), MessageType = SchemaRunnerMessageType.Directory }, cancellationToken);
            sendDirecotrtyInfo.Wait(cancellationToken);
        }

        /// <summary>
        /// One signed message per attribute; null entries in the sequence are still sent as their
        /// own messages.
        /// </summary>
        private void SendDirectoryAttributes(Grpc.Core.IClientStreamWriter<RefreshSchemaCommand> send, IEnumerable<DirectoryAttributeDetail?> details)
        {
            // Now send each attribute
            foreach (DirectoryAttributeDetail? addressBook in details)
            {
                RefreshSchemaCommand refreshSchemaCommand = new RefreshSchemaCommand() { DataEnvelope = EncryptAndSignPayload(addressBook), MessageType = SchemaRunnerMessageType.Attribute };
                send.WriteAsync(refreshSchemaCommand, cancellationToken).Wait(cancellationToken);
            }
        }

        /// <summary>
        /// One signed message per address book; an empty sequence writes nothing.
        /// </summary>
        private void SendAddressBooks(Grpc.Core.IClientStreamWriter<RefreshSchemaCommand> send, IEnumerable<AddressBook> addresBooks)
        {
            // Now send each address book
            foreach (AddressBook addressBook in addresBooks)
            {
                RefreshSchemaCommand refreshSchemaCommand = new RefreshSchemaCommand() { DataEnvelope = EncryptAndSignPayload(addressBook), MessageType = SchemaRunnerMessageType.AddressBook };
                send.WriteAsync(refreshSchemaCommand, cancellationToken).Wait(cancellationToken);
            }
        }
    }
}
