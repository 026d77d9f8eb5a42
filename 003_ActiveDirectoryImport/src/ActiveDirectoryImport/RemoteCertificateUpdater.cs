/*
 * Periodically fetches details of related agents from a remote password-sync service over gRPC, as
 * the data source for the inherited certificate-update logic. The client must be passed in through
 * the Run overload that takes it, because GetLatestAgents uses that stored client. Each reply is
 * verified and decrypted with the agent encryptor, and only a verified payload is deserialized.
 */
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Serialization;
using WelbeRia.PowerSyncPro.SyncAgent;
using Grpc.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace ActiveDirectoryImport
{
    internal class RemoteCertificateUpdater : BasePeriodicCertificateUpdater, ISyncAgentPeriodicCertificateUpdater
    {
        private readonly IAgentDataEncryptor _agentEncryptor;
        /// <summary>
        /// Null until Run(client, token) assigns it, so GetLatestAgents called earlier would throw.
        /// </summary>
        private RemotePasswordSyncService.RemotePasswordSyncServiceClient _client;
        private readonly IAgent _agent;

        public RemoteCertificateUpdater(IConfiguration configuration
            , IAgentCertificatesStorage agentCertificateStorage
            , ILoggerFactory loggerFactory
            , IAgentDataEncryptor agentEncryptor
            , IAgent agent) : base(configuration, agentCertificateStorage, loggerFactory)
        {
            _agentEncryptor = agentEncryptor;
            _agent = agent;
        }

        public async Task Run(RemotePasswordSyncService.RemotePasswordSyncServiceClient client, System.Threading.CancellationToken cancellationToken)
        {
            // Stored before delegating so the overridden GetLatestAgents can reach the server.
            _client = client;
            await Run(cancellationToken);
        }

        protected override async Task<AgentPublicDetailsHeader> GetLatestAgents()
        {
            // Identifies this machine to the server as a Decryptor agent, including the
            // encryptor's server thumbprint.
            var request = new RelatedAgentRequestMessage()
            {
                InitialRequest = new AgentActiveRequest()
                {
                    AgentType = RemoteAgentType.Decryptor,
                    ComputerName = _agent.ComputerName,
                    DomainName = _agent.DomainName,
                    Thumbprint = _agentEncryptor.ServerThumbprint
                }
            };

            var responseFromServer = await _client.GetRelatedAgentsAsync(request);

            // Decryption and signature check happen together; a failed check leaves the bytes
            // unparsed.
            if (_agentEncryptor.VerifyAndDecryptData(responseFromServer.EncryptedPayload.Data, responseFromServer.EncryptedPayload.Signature, out var bytes))
            {
                return JsonSerializer.Deserialize<AgentPublicDetailsHeader>(bytes, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);
            }

            // Null signals a response that could not be verified or decrypted.
            return null;
        }

    }
}
