/*
 * Streams Active Directory containers to a remote process over a client-streaming gRPC call. The
 * first message is the header, encrypted without signing and typed Initialise. Each container the
 * driver returns follows as its own signed and encrypted message. A data-less
 * ImportContainersComplete message comes last, and then the request stream is closed. Every write
 * is waited on before the next begins, and the single response is read only after the stream is
 * completed; its Success flag is logged.
 */
using System.Threading;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.SyncAgent;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory;
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Import;
using Grpc.Core;
using WelbeRia.PowerSyncPro.Driver.Data;
namespace ActiveDirectoryImport
{
internal class ActiveDirectoryImportContainersProcess:GrpcCommandHandlerBase<WelbeRia.PowerSyncPro.Driver.Data.ImportContainersProcess.ImportContainersProcessClient,
object>,IImportContainersHandler,ICommandHandler<WelbeRia.PowerSyncPro.Driver.Data.ImportContainersProcess.ImportContainersProcessClient,
object>
{private readonly IActiveDirectoryImportContainersDriverLocal containersDriver;
public ActiveDirectoryImportContainersProcess(
   ILoggerFactory loggerFactory,
   IAgentDataEncryptor dataEncryptor,
   IAgent agent,
   IDomainStorage domainStorage,IActiveDirectoryImportContainersDriverLocal driver):base(ResourceStrings.GetString(2586),loggerFactory,dataEncryptor,agent,domainStorage){containersDriver=driver;}
protected override void SendImportObjects(WelbeRia.PowerSyncPro.Driver.Data.ImportContainersProcess.ImportContainersProcessClient client)
{ logger.LogInformation(ResourceStrings.GetString(2465));
(containersDriver).SetUpStatusLogging(SyncAgentLogger);
WelbeRia.PowerSyncPro.Driver.Data.ImportContainersProcess.ImportContainersProcessClient processClient=client;
AsyncClientStreamingCall<ImportContainersCommand,ImportContainersCompleteResponse>call;
ImportContainersCompleteResponse response;
CancellationToken token=cancellationToken;
using(call=processClient.ImportContainersDataSend(cancellationToken:token))
{SendHeader(call.RequestStream,headerMessage);
// Each container becomes one message. With no containers, the stream holds only the header and the
// completion message.
foreach(ContainerDetails details in(containersDriver).GetContainers(directoryConnection))
{ContainerDetails container=details;
SendContainer(call.RequestStream,container);}
// This message has only a type and no data envelope, so the receiver can tell the list is finished
// from the type alone.
SendMessageType(call.RequestStream,ImportContainersMessageType.ImportContainersComplete);
logger.LogInformation(ResourceStrings.GetString(2518));
// The request stream is closed before ResponseAsync is read, so the blocking wait on the response
// comes after the server has seen every message.
call.RequestStream.CompleteAsync().Wait(cancellationToken);
response=call.ResponseAsync.Result;
logger.LogInformation(ResourceStrings.GetString(2527)+response.Success);}}
private void SendHeader(IClientStreamWriter<ImportContainersCommand>requestStream,RemoteAgentHeaderMessage header)
{(requestStream).WriteAsync(new ImportContainersCommand(){DataEnvelope=this.EncryptPayload<RemoteAgentHeaderMessage>(header),MessageType=ImportContainersMessageType.Initialise},cancellationToken).Wait(cancellationToken);}
private void SendContainer(IClientStreamWriter<ImportContainersCommand>requestStream,ContainerDetails container)
{(requestStream).WriteAsync(new ImportContainersCommand(){DataEnvelope=this.EncryptAndSignPayload<ContainerDetails>(container),MessageType=ImportContainersMessageType.ImportContainerObject},cancellationToken).Wait(cancellationToken);}
/// <summary>
/// Builds a message with just a type, for markers that carry no payload.
/// </summary>
private void SendMessageType(IClientStreamWriter<ImportContainersCommand>requestStream,ImportContainersMessageType messageType)
{(requestStream).WriteAsync(new ImportContainersCommand(){MessageType=messageType},cancellationToken).Wait(cancellationToken);}
}
}
