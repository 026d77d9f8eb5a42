/*
 * Runs an Active Directory export requested by a remote process over a bidirectional gRPC stream.
 * SendImportObjects opens the call, sends an encrypted header, prepares the export driver on the
 * shared directory connection, and then hands both streams to ProcessExportRequests. That loop
 * decrypts incoming pages and gathers them until one is marked as the last of its command. It then
 * merges them into one ExportObjectCommand, and ExportAndSend runs the driver and writes the
 * signed, encrypted result back on the same call.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory;
using WelbeRia.PowerSyncPro.Driver.Data.ExportCommand;
using WelbeRia.PowerSyncPro.SyncAgent;
using WelbeRia.PowerSyncPro.Agents;
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Export;
using Grpc.Core;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;
namespace ActiveDirectoryImport
{
internal partial class ActiveDirectoryExportProcess:GrpcCommandHandlerBase<WelbeRia.PowerSyncPro.Driver.Data.ExportObjectsProcess.ExportObjectsProcessClient,
WelbeRia.PowerSyncPro.Driver.ExportObjectsRemoteData>,IExportObjectsHandler,ICommandHandler<WelbeRia.PowerSyncPro.Driver.Data.ExportObjectsProcess.ExportObjectsProcessClient,
WelbeRia.PowerSyncPro.Driver.ExportObjectsRemoteData>
{private readonly IActiveDirectoryExportObjectDriverLocal exportDriver;
public ActiveDirectoryExportProcess(ILoggerFactory loggerFactory,IDomainStorage domainStorage,IAgent agent,IAgentDataEncryptor dataEncryptor, IActiveDirectoryExportObjectDriverLocal driver):

   base(
   ResourceStrings.GetString(2436),
   loggerFactory,
   dataEncryptor,
   agent,
   domainStorage)
{exportDriver=driver;}
protected override void SendImportObjects(WelbeRia.PowerSyncPro.Driver.Data.ExportObjectsProcess.ExportObjectsProcessClient client)
{ logger.LogInformation(ResourceStrings.GetString(1588));
// The header is written and the driver is fully prepared before any response is read, so the first
// completed command can be exported at once.
using(AsyncDuplexStreamingCall<ExportObjectCreatedRequest,ExportObjectCreateResponse>call=client.ExportObjectDataSend())
{SendHeader(call.RequestStream,headerMessage);
(exportDriver).SetUpStatusLogging(SyncAgentLogger);
(exportDriver).InitialiseConnection(directoryConnection);
// Recycle-bin setup runs only when the incoming command's flag is set; otherwise the driver keeps
// only the plain connection setup.
if(command.RecyleBinEnabled)
{(exportDriver).SetUpForRecycleBin(directoryConnection);}
logger.LogInformation(ResourceStrings.GetString(1703));
// Blocks until the remote side sends its completion marker or the response stream ends.
ProcessExportRequests(call.ResponseStream,call.RequestStream);}}
private void ProcessExportRequests(IAsyncStreamReader<ExportObjectCreateResponse>responseStream,IClientStreamWriter<ExportObjectCreatedRequest>requestStream)
{List<PagedExportObjectCommand>pages=new List<PagedExportObjectCommand>();
// Each MoveNext is waited on synchronously; it yields false when the stream ends, which leads to
// the error log after the loop.
while(responseStream.MoveNext(cancellationToken).Result)
{if(responseStream.Current.ExportSendComplete)
{logger.LogInformation(ResourceStrings.GetString(1845));
// Returning here skips the error log below, which marks a normal finish.
return;}
PagedExportObjectCommand page=this.VerifyAndDecryptDataEnvelope<PagedExportObjectCommand>(responseStream.Current.DataEnvelope);
pages.Add(page);
// Pages build up until one carries PagedSendComplete; for example, three messages with the flag on
// the third become one command made from all three pages, and the list starts empty again for the
// next command.
if(page.PagedSendComplete)
{logger.LogInformation(ResourceStrings.GetString(1962));
ExportAndSend(ExportObjectCommand.FromPagedExportObjects(pages.ToArray()),requestStream);
pages=new List<PagedExportObjectCommand>();
logger.LogInformation(ResourceStrings.GetString(2027));}
else
{logger.LogInformation(ResourceStrings.GetString(2122));}}
// Reached only when the stream closes without an ExportSendComplete message.
logger.LogError(ResourceStrings.GetString(2197));}
/// <summary>
/// Produces one result message per assembled command. The write is waited on before returning, so
/// results go out in the order their commands finished.
/// </summary>
private void ExportAndSend(ExportObjectCommand exportCommand,IClientStreamWriter<ExportObjectCreatedRequest>requestStream)
{ExportObjectOutput output=(exportDriver).ExportObject(exportCommand,directoryConnection,command.SyncProfile);
(requestStream).WriteAsync(new ExportObjectCreatedRequest(){DataEnvelope=this.EncryptAndSignPayload<ExportObjectOutput>(output),IsInitialise=false},cancellationToken).Wait(cancellationToken);}
/// <summary>
/// The header uses EncryptPayload rather than EncryptAndSignPayload and is flagged IsInitialise=true.
/// Every result message uses false.
/// </summary>
private void SendHeader(IClientStreamWriter<ExportObjectCreatedRequest>requestStream,RemoteAgentHeaderMessage header)
{logger.LogInformation(ResourceStrings.GetString(2349)+header.CommandCorrelationId);
(requestStream).WriteAsync(new ExportObjectCreatedRequest(){DataEnvelope=this.EncryptPayload<RemoteAgentHeaderMessage>(header),IsInitialise=true},cancellationToken).Wait(cancellationToken);}
}}
