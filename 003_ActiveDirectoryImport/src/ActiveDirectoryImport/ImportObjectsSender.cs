using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;
using static WelbeRia.PowerSyncPro.Driver.Data.ImportObjectsProcess;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Import;
using WelbeRia.PowerSyncPro.Driver.Data.SearchResults;
using WelbeRia.PowerSyncPro.SyncAgent;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace ActiveDirectoryImport
{
    /// <summary>
    /// Initiate an Import of the objects from active directory, the local import and deleted object
    /// drivers are supplied through the constructor
    /// </summary>
    internal class ImportObjectsSender(ILoggerFactory loggerFactory, IDomainStorage domain, IAgent agent,
            IAgentDataEncryptor encryptor, IActiveDirectoryImportObjectsDriverLocal importObjectsDriverLocal,
            IActiveDirectoryDeletedObjectsDriverLocal deletedObjectsDriverLocal) :
            GrpcCommandHandlerBase<ImportObjectsProcessClient, ImportObjectsRemoteData>(Resx.Process_Import, 
                loggerFactory, encryptor, agent, domain),
            IImportStreamHandler,
            ICommandHandler<ImportObjectsProcessClient, ImportObjectsRemoteData>
    {
        /// <summary>
        /// Execute the download task
        /// </summary>
        /// <param name="client">Client for the specific gRPC service</param>
        protected override void SendImportObjects(ImportObjectsProcessClient client)
        {
            using var call = client.ImportObjectsDataSend(cancellationToken: cancellationToken);

            // The header always goes first on the stream, ahead of the directory state and every
            // result message.
            SendHeaderMessage(call.RequestStream, headerMessage);
            logger.LogInformation("Load what active directory implementations supports and report back");
            
            // any special handling for the driver
            importObjectsDriverLocal.SetUpStatusLogging(SyncAgentLogger);

            logger.LogInformation("Return highest committed USN");
            // The highest committed USN is read before any deleted, new or changed results are
            // fetched, and it is sent straight after the header.
            var directoryDetail = importObjectsDriverLocal.ReturnHighestCommittedUsn(directoryConnection);
            
            // send the local driver state so the agent can decide what to do next
            SendLocalDriverDetails(call.RequestStream, directoryDetail);
           
            // Deleted objects are only looked up for an incremental import that starts from
            // command.NextUsn. DeletedResultsComplete is still sent on a full import, so the
            // receiver always gets all three end markers in a fixed order.
            if (!command.IsFullImport)
            {
                logger.LogInformation("Get deleted results");
                foreach (var deletedResult in deletedObjectsDriverLocal.ReturnDeletedResults(
                             command.NextUsn, directoryConnection, directoryDetail.DefaultNamingContext))
                {
                    SendEntryObject(call.RequestStream, deletedResult, ImportObjectsMessageType.DeletedResult);
                }
            }
            SendEndOfMessages(call.RequestStream, ImportObjectsMessageType.DeletedResultsComplete);
            
            logger.LogInformation("Get new objects and send them back");
            using var newResultsEnumerator = importObjectsDriverLocal
                .ReturnNewObjects(directoryConnection, directoryDetail.DefaultNamingContext, command).GetEnumerator();
            
            while (newResultsEnumerator.MoveNext())
            {
                SendEntryObject(call.RequestStream, newResultsEnumerator.Current, 
                    ImportObjectsMessageType.NewResult);
            }
            SendEndOfMessages(call.RequestStream, ImportObjectsMessageType.NewResultsComplete);
            
            logger.LogInformation("Return changed objects");
            foreach (var changedResult in importObjectsDriverLocal
                .ReturnChangedObjects(directoryConnection, 
                    directoryDetail.DefaultNamingContext, command))
            {
                SendEntryObject(call.RequestStream, changedResult, ImportObjectsMessageType.ChangedResult);
            }
            
            SendEndOfMessages(call.RequestStream, ImportObjectsMessageType.ChangeResultsComplete);
            
            logger.LogInformation("Process finished logging result");
            // The request stream must be completed before the response is awaited. The server only
            // replies after the client finishes, so reading Result first would block.
            call.RequestStream.CompleteAsync().Wait(cancellationToken);
            var response = call.ResponseAsync.Result;
            logger.LogInformation($"Import complete success = {response.Success}");
        }
        
        /// <summary>
        /// Send the header to the application
        /// </summary>
        /// <param name="streamWriter">The channel to talk back to</param>
        /// <param name="header">The header record</param>
        private void SendHeaderMessage(IClientStreamWriter<ImportObjectCommand> streamWriter, RemoteAgentHeaderMessage header)
        {
            // Each write is waited on before the next one starts, because a gRPC client stream
            // allows only one pending write at a time.
            Task writeTask = streamWriter.WriteAsync(new ImportObjectCommand {
                DataEnvelope = EncryptPayload(header),
                MessageType = ImportObjectsMessageType.SendHeaderData
            }, cancellationToken);
            writeTask.Wait(cancellationToken);
        }

        /// <summary>
        /// Send the local details of the directory import state
        /// </summary>
        /// <param name="streamWriter">The channel to talk back to</param>
        /// <param name="directoryImportState">The local driver details</param>
        private void SendLocalDriverDetails(IClientStreamWriter<ImportObjectCommand> streamWriter, 
            DirectoryImportState directoryImportState)
        {
            Task writeTask = streamWriter.WriteAsync(new ImportObjectCommand
            {
                DataEnvelope = EncryptAndSignPayload(directoryImportState),
                MessageType = ImportObjectsMessageType.DirectoryState
            }, cancellationToken);
            writeTask.Wait(cancellationToken);
        }

        /// <summary>
        /// Send an active directory entry back to the application
        /// </summary>
        /// <param name="streamWriter">The channel to talk back to</param>
        /// <param name="entry">The result row</param>
        /// <param name="iomType">Type of object result, is it New, Deleted or Changed</param>
        private void SendEntryObject(IClientStreamWriter<ImportObjectCommand> streamWriter, EntryObjectResult entry, 
            ImportObjectsMessageType iomType)
        {
            // Extra pages of large attributes go out before the entry itself, so every
            // ContinuedAttributes message for an object comes before that object's own result
            // message.
            HandleChunkSending(streamWriter, entry, iomType == ImportObjectsMessageType.NewResult);
            SendEntryMessage(streamWriter, entry, iomType);
        }

        /// <summary>
        /// Send the entry row as a single message
        /// </summary>
        /// <param name="streamWriter">The channel to use</param>
        /// <param name="entry">The row to send</param>
        /// <param name="iomType">The message type</param>
        private void SendEntryMessage(IClientStreamWriter<ImportObjectCommand> streamWriter, 
            EntryObjectResult entry, ImportObjectsMessageType iomType)
        {
            Task writeTask = streamWriter.WriteAsync(new ImportObjectCommand
            {
                DataEnvelope = EncryptAndSignPayload(entry),
                MessageType = iomType
            }, cancellationToken);
            writeTask.Wait(cancellationToken);
        }

        /// <summary>
        /// Send the remaining attribute values that have not been sent
        /// </summary>
        /// <param name="streamWriter">The channel to use</param>
        /// <param name="entry">The row to send</param>
        /// <param name="isNewObject">Whether it is a new object or not</param>
        private void HandleChunkSending(IClientStreamWriter<ImportObjectCommand> streamWriter, 
            EntryObjectResult entry, bool isNewObject)
        {
            // The keys are copied into a list first because the loop adds and removes dictionary
            // entries, which would break enumeration of the live key collection.
            foreach (string key in entry.AttributeResults.Keys.Where(key => key.Contains(";range="))
                         .ToList<string>())
            {
                string originalAttribute = key.Split(';')[0];
                try
                {
                    // An existing object whose attribute is not listed as changed loses the
                    // partial key and sends no further pages, so unchanged large attributes are
                    // never paged in.
                    if (!(LoadPartialResultChunks(originalAttribute, entry, isNewObject)))
                        entry.AttributeResults.Remove(key);
                    else
                    {
                        // The first page moves from the ";range=" key to the plain attribute name,
                        // so the entry message later sent for this object carries it under its
                        // real name.
                        entry.AttributeResults[originalAttribute] = entry.AttributeResults[key];
                        entry.AttributeResults[originalAttribute].AttributeName = originalAttribute;
                        entry.AttributeResults.Remove(key);
                        // Without a parseable end in the key, the first page is taken to have
                        // ended at 1499, so paging resumes at 1500; a key ending "-2999" resumes
                        // at 3000.
                        var endNum = ActiveDirectoryConstants.GetRangeEnd(key) ?? 1499;
                        endNum++;
                        HandlePartialAttribute(streamWriter, entry, originalAttribute, endNum);
                    }
                }
                catch (Exception e)
                {
                    SyncAgentLogger.LogError(Resx.Error_Downloading_Partial_Attributes + originalAttribute, 
                        entry.Path, e.Message, e);
                }
            }
        }

        /// <summary>
        /// Handle sending back partial attributes, if all of the attribute values have been sent
        /// then just send the original entry message
        /// </summary>
        /// <param name="streamWriter">Where to send the data</param>
        /// <param name="entry">The overall entry object</param>
        /// <param name="attribute">The attribute to send data for</param>
        /// <param name="pageStart">The page to start sending data back from</param>
        private void HandlePartialAttribute(IClientStreamWriter<ImportObjectCommand> streamWriter, EntryObjectResult entry, 
            string attribute, int pageStart)
        {
            do
            {
                // Each request asks for everything from pageStart on; the directory answers with
                // the slice it will return, and the end of that slice gives the next start.
                string pageAttribute = $"{attribute};range={pageStart}-*";
                EntryObjectResult entryObjectResult = importObjectsDriverLocal.LoadPagedAttributeValues(entry,
                    directoryConnection, pageAttribute, attribute)!;
                var nextAttribute = entryObjectResult
                    .AttributeResults.Keys.FirstOrDefault(a => a.StartsWith(attribute, StringComparison.OrdinalIgnoreCase));

                // A reply with no matching attribute ends paging without sending anything for this
                // page.
                if (nextAttribute == null)
                    break;

                // if the range is still sending attribute;range=* then all of the values have been sent back update 
                // the name
                if (nextAttribute != attribute)
                {
                    entryObjectResult.AttributeResults[attribute] = entryObjectResult.AttributeResults[nextAttribute];
                    entryObjectResult.AttributeResults[attribute].AttributeName = attribute;
                    entryObjectResult.AttributeResults.Remove(nextAttribute);
                }
                SendEntryMessage(streamWriter, entryObjectResult, ImportObjectsMessageType.ContinuedAttributes);
                
                // When there is no range end, as on the last page, paging stops. Otherwise the
                // loop resumes at the end value itself, with no "+1".
                int? nextPageStart = ActiveDirectoryConstants.GetRangeEnd(nextAttribute);
                if (nextPageStart == null)
                    break;
                pageStart = nextPageStart.Value;
            } while (true);
        }

        /// <summary>
        ///  Determine whether to send a chunk of attribute messages, for existing objects only send them if the
        ///  attribute has been changed
        /// </summary>
        /// <param name="attribute">The attribute name</param>
        /// <param name="entry">The full result object</param>
        /// <param name="isNewObject">Whether it is a new object or not</param>
        /// <returns>Whether the chunks of the attribute should be sent</returns>
        private bool LoadPartialResultChunks(string attribute, EntryObjectResult entry, bool isNewObject)
        {
            // A new object has no earlier copy, so every attribute that was split into pages has
            // to be sent in full.
            if (isNewObject)
            {
                return true;
            }

            // The name match ignores case, because the attribute name taken from the range key may
            // not have the same case as the changed-attribute list.
            return entry.ChangedAttributes
                .Any(c => c.Name.Equals(attribute, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Execute the end of message 
        /// </summary>
        /// <param name="streamWriter">Where to send the message to</param>
        /// <param name="endMessage">What message should be sent</param>
        private void SendEndOfMessages(IClientStreamWriter<ImportObjectCommand> streamWriter,
            ImportObjectsMessageType endMessage)
        {
            // End markers carry no data envelope; the message type alone tells the receiver that
            // one result group is finished.
            streamWriter.WriteAsync(new ImportObjectCommand
            {
                MessageType = endMessage
            }, cancellationToken).Wait(cancellationToken);
        }
    }
}
