/*
 * Serves offline domain join requests sent by a remote party over one bidirectional stream. Run
 * opens the stream and attaches a remote status logger to the driver. It then sends an identifying
 * first message and loops over incoming commands. Each command is verified and decrypted, and a
 * package is generated with the stored credentials for the requested domain. The serialized result
 * is encrypted, signed and written back under the command's correlation id. A thrown exception
 * during generation becomes a failed result, so the loop keeps serving later commands.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory.OfflineDomainJoin;
using WelbeRia.PowerSyncPro.Driver.Data;
using static WelbeRia.PowerSyncPro.Driver.Data.OfflineDomainJoinProcess;
using static WelbeRia.PowerSyncPro.Driver.Data.RemoteJobLoggingProcess;
using WelbeRia.PowerSyncPro.Serialization;
using WelbeRia.PowerSyncPro.SyncAgent;
using WelbeRia.PowerSyncPro.SyncAgent.Processors;

using Microsoft.Extensions.Logging;

namespace ActiveDirectoryImport
{
internal class OfflineDomainJoinRunner : IOfflineDomainJoinProcessRunner
{
public OfflineDomainJoinRunner(
ILoggerFactory loggerFactory,
IAgentDataEncryptor agentDataEncryptor,
IAgent agent,
IDomainStorage domainStorage,
IActiveDirectoryOfflineDomainJoinDriverLocal offlineDomainJoinDriverLocal
)
{
this.logger = loggerFactory.CreateLogger(categoryName : "OfflineDomainJoinProcessRunner");
this.driverLocal = offlineDomainJoinDriverLocal;
this.agent = agent;
this.encryptor = agentDataEncryptor;
this.domainStorage = domainStorage;
}

public async Task Run(
OfflineDomainJoinProcessClient remote,
RemoteJobLoggingProcessClient logClient,
CancellationToken cancellationToken
)
{
// The using block disposes the call once the response stream ends and the loop exits.
using (var stream = remote.OfflineDomainJoinStream(cancellationToken: cancellationToken))
{
// Driver logging
var statusLogger = new RemoteDriverLogger(this.encryptor, this.agent);
// The log stream is opened before the driver receives the logger, so status messages raised during
// package generation can reach the remote side.
statusLogger.OpenLogStream(
this.logger,
true,
this.CreateHeaderMessage(),
logClient,
cancellationToken
);

// This has to run before any GeneratePackage call for those driver messages to be forwarded.
this.driverLocal.SetUpStatusLogging(statusLogger);

// This first message carries only InitialRequest and no data envelope. It identifies this agent by
// computer name, domain and server thumbprint before any command is read.
await stream.RequestStream.WriteAsync(
new OfflineDomainJoinResultMessage()
{
InitialRequest = new AgentActiveRequest()
{
AgentType = WelbeRia.PowerSyncPro.Driver.Data.RemoteAgentType.AgentTypeSyncAgent,
ComputerName = this.agent.ComputerName,
DomainName = this.agent.DomainName,
Thumbprint = this.encryptor.ServerThumbprint
}
},
cancellationToken
);

// Commands are handled one at a time: the next one is not read until the reply to the current one
// has been written.
while (await stream.ResponseStream.MoveNext(cancellationToken))
{
var request = this.DecryptData(stream.ResponseStream.Current);
// The correlation id is read from the unencrypted envelope and copied into the reply so each
// result can be matched to its command.
var commandCorrelationId = stream.ResponseStream.Current.DataEnvelope.CommandCorrelationId;

logger.LogInformation("Got offline domain join request for domain " + request.Domain + " for computer " + request.MachineName);

var result = await this.RunOfflineDomainJoinProcess(request);

// The result is serialized with the same options used to deserialize requests, and the signature
// produced here travels in the envelope next to the encrypted bytes.
var outboundData = this.encryptor.EncryptAndSignDataAsByteString( JsonSerializer.SerializeToUtf8Bytes(result, options: DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions), out var signature);

logger.LogInformation("Offline Domain Join Process completed");

// Send the result back
await stream.RequestStream.WriteAsync(new OfflineDomainJoinResultMessage()
{
    DataEnvelope = new EncyrptedDataEnvelope()
    {   
        CommandCorrelationId = commandCorrelationId,
        Data = outboundData,
        Signature = signature
    }
}, cancellationToken);
logger.LogInformation("Offline Domain Join Process Send Result To Remote");
}
}
}

private async Task<OfflineDomainJoinPackageResult> RunOfflineDomainJoinProcess(OfflineDomainJoinData objRequest)
{
try
{
// The credentials stored for the requested domain name are passed to the driver as the account
// used to generate the package.
var domain = this.domainStorage.LoadDomainDetails(objRequest.Domain);

var result = await this.driverLocal.GeneratePackage(
domain.Username,
domain.Password,
objRequest.MachineName,
objRequest.Domain,
objRequest.AllowAccountReuse,
objRequest.OrgUnit
);

// A failed result is still returned and sent back; only the log level differs.
if (result.WasSuccessful) { this.logger.LogInformation("Offline Domain Join Process Completed"); }
else { this.logger.LogError("Error running offline domain join process" + result.ErrorMessage); }

return result;
}
catch (Exception e)
{
// The exception message becomes the result's error text, so the remote side gets a failure reply
// instead of the stream faulting.
var result = new OfflineDomainJoinPackageResult()
{
ErrorMessage = e.Message,
WasSuccessful = false
};
this.logger.LogCritical(exception: e, message: "Unhandled exception in RunRefreshProcess:" + e.Message);
return result;
}
}

private OfflineDomainJoinData DecryptData(OfflineDomainJoinCommand commandEnvelope)
{
// Signature verification and decryption happen in a single call, and failure of either one yields
// null here.
if (!this.encryptor.VerifyAndDecryptData(commandEnvelope.DataEnvelope.Data,
commandEnvelope.DataEnvelope.Signature, out var decryptedCommand))
{
this.logger.LogError("Error performing offline domain join");
return null;
}

return JsonSerializer.Deserialize<OfflineDomainJoinData>(decryptedCommand, options: DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);
}

private RemoteAgentHeaderMessage CreateHeaderMessage()
{
// The header repeats the agent identity used in the initial request but takes the agent type from
// the agent instead of a fixed value.
var header = new RemoteAgentHeaderMessage()
{
AgentType = agent.AgentType,
ComputerName = agent.ComputerName,
Domain = agent.DomainName,
Thumbprint = encryptor.ServerThumbprint
};
return header;
}

private readonly IActiveDirectoryOfflineDomainJoinDriver driverLocal;

private readonly IAgentDataEncryptor encryptor;

private readonly IDomainStorage domainStorage;

private readonly IAgent agent;

private readonly Microsoft.Extensions.Logging.ILogger logger;
}
}
