/*
 * Sends agent requests to a configured server over a shared named HttpClient and turns the replies
 * back into typed payloads. Each send stamps the request with the agent's identity, assembly
 * version and OS description, wraps it in an AgentMessage, and lets the encryptor attach the
 * payload before posting to the base URL plus endpoint. On the typed path, HandleHttpResponse
 * requires status 200 and parses a ServerMessage, then HandleResponse verifies, decrypts, checks
 * and unpacks the inner payload. The version and OS strings are static caches shared by every
 * instance, while the base URL is cached per instance. The synchronous methods block on .Result
 * until the server answers.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

using WelbeRia.PowerSyncPro;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Serialization;

using Microsoft.Extensions.Logging;
using System.Management;

namespace WelbeRia.PowerSyncPro.Agents
{
    public class AgentApi : IAgentApi
    {
        #region Constructor
        /// <summary>
        /// The named client is created once here and reused by every send and by PostMessage.
        /// </summary>
        public AgentApi(ILoggerFactory logger, IAgent agent, IHttpClientFactory httpClientFactory, IAgentDataEncryptor agentDataEncryptor)
        {
            _logger = logger.CreateLogger("AgentApi");

            _agent = agent;
            Client = httpClientFactory.CreateClient("PowerSyncClient");
            _agentleaveDataEncryptor = agentDataEncryptor;
        }
        #endregion

        #region public method
        /// <summary>
        /// Static, so every instance shares them; each is filled on first read.
        /// </summary>
        private static string _seviceVersion;
        private static string _osVersion;

        private HttpClient Client { get; set; }

        private string _baseUrl;
        /// <summary>
        /// Reads the "url" setting on first access and caches it. A missing or non-string value
        /// leaves the cache null and throws ArgumentException, so the next access retries.
        /// </summary>
        private string ServerUrl
        {
            get
            {
                if (_baseUrl == null)
                {
                    var url = _agent.Settings.GetValue("url") as string;
                    if (url == null)
                    {
                        throw new ArgumentException("agent url missing");
                    }

                    // Only one trailing slash is removed: "a/" becomes "a", but "a//" becomes
                    // "a/".
                    if (url.EndsWith('/')) url = url.Substring(0, url.Length - 1);

                    _baseUrl = url;
                }

                return _baseUrl;
            }
        }

        public virtual string Version
        {
            get
            {
                if (string.IsNullOrEmpty(_seviceVersion))
                {
                    _seviceVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }

                return _seviceVersion;
            }
        }

        public virtual string OSVersion
        {
            get
            {
                // The lookup runs again while the cache is null or empty, because a failed query
                // returns empty without storing anything.
                if (string.IsNullOrEmpty(_osVersion))
                {
                    try
                    {
                        using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                        {
                            var moc = searcher.Get();
                            if (moc != null)
                            {
                                // Builds "Version - Caption - OSArchitecture"; a null caption
                                // leaves the middle part empty, and with several rows the last one
                                // wins.
                                foreach (var queryObj in moc)
                                {
                                    _osVersion = queryObj["Version"].ToString() + " - " + queryObj["Caption"]?.ToString() + " - " + queryObj["OSArchitecture"].ToString();
                                }
                            }
                            
                            // A caption such as "Microsoft Windows Server ..." ends up as " WinSvr
                            // ...", keeping the leading space left by the first removal. With no
                            // rows, _osVersion is still null here, so Replace throws and the catch
                            // below returns empty.
                            _osVersion = _osVersion.Replace("Microsoft", "");
                            _osVersion = _osVersion.Replace("Windows Server", "WinSvr");
                        }
                    }
                    catch (Exception e)
                    {
                        // This is a capture then ignore block, events should not fail because the OS version lookup fails, thus the empty string
                        return string.Empty;
                    }
                }
                return _osVersion;
            }
        }

        /// <summary>
        /// Fails fast with ArgumentException before any network call when the encryptor reports it
        /// is not valid.
        /// </summary>
        public virtual TResponse SendMessage<TResponse, TRequest>(string urlEndPoint, TRequest request, CancellationToken cancellationToken = default)
            where TResponse : ServerPayload
            where TRequest : AgentPayload
        {
            if (!_agentleaveDataEncryptor.IsValid())
            {
                throw new ArgumentException("no server certificate available, please re-register this computer");
            }

            // These fields are set before AttachPayload runs, so the request it receives already
            // carries them.
            request.AgentType = _agent.AgentType;
            request.ComputerName = _agent.ComputerName;

            request.Domain = _agent.DomainName;
            request.Version = Version;
            request.OSVersion = OSVersion;

            // The envelope repeats the agent identity and names the server certificate by its
            // thumbprint; the encryptor adds the payload itself.
            var agentMessage = new AgentMessage()
            {
                AgentType = _agent.AgentType,
                ComputerName = _agent.ComputerName,
                Domain = _agent.DomainName,
                Thumbprint = _agentleaveDataEncryptor.ServerThumbprint
            };

            // attach payload to agentMessage
            _agentleaveDataEncryptor.AttachPayload(request, agentMessage);
            // Blocks the calling thread until the server replies; HandleHttpResponse then unpacks
            // the reply.
            var httpResponse = Client.PostAsync(ServerUrl + urlEndPoint, JsonContent.Create(agentMessage)).Result;
            return HandleHttpResponse<TResponse>(httpResponse);
        }

        /// <summary>
        /// Only status 200 is accepted, so another success code such as 204 still throws. Any
        /// exception from parsing or from HandleResponse is logged with the raw body and rethrown
        /// unchanged.
        /// </summary>
        private TResponseType HandleHttpResponse<TResponseType>(HttpResponseMessage httpResponse) where TResponseType : ServerPayload
        {
            if (httpResponse.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("failed to communicate to server. level 1 error. reason: " + httpResponse.ReasonPhrase);
            }

            var responseString = httpResponse.Content.ReadAsStringAsync().Result;
            try
            {
                var serverMessagess = JsonSerializer.Deserialize<ServerMessage>(responseString, DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions);
                return HandleResponse<TResponseType>(serverMessagess);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to Map HTTPResponse to object", responseString);
                throw;
            }
        }

        /// <summary>
        /// Checks run in this order: server error text, signature and decryption, JSON parse,
        /// agent-type match, then certificate storage. Being protected, it can be given a
        /// ServerMessage directly, without going through HTTP.
        /// </summary>
        protected TResponse HandleResponse<TResponse>(ServerMessage serverMessage) where TResponse : ServerPayload
        {
            if (serverMessage.ErrorMessage != null)
            {
                throw new Exception(serverMessage.ErrorMessage);
            }

            byte[] bytes;
            // A false result here means the encryptor rejected the message, so the reply is
            // treated as a failed exchange.
            if (!_agentleaveDataEncryptor.VerifyAndDecryptData(serverMessage, out bytes))
            {
                throw new Exception("failed to communicate to server. level 2 error");
            }

            TResponse payloadObject = JsonSerializer.Deserialize<TResponse>(
                System.Text.Encoding.UTF8.GetString(bytes),
                DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions);

            // Rejects a decrypted payload meant for a different agent type.
            if (payloadObject.AgentType != _agent.AgentType)
            {
                throw new Exception("failed to communicate to server. level 3 error");
            }

            // A certificate that comes back with the payload is stored only after every check
            // above has passed.
            if (payloadObject.Certificate != null)
            {
                _agentleaveDataEncryptor.StoreServerCertificate(payloadObject.Certificate);
            }

            return payloadObject;
        }

        /// <summary>
        /// Prepares the message exactly as SendMessage does, but ignores the reply body. It returns
        /// false for any non-2xx status instead of throwing.
        /// </summary>
        public bool SendMessageNoResponse<TRequest>(string urlEndPoint, TRequest request) where TRequest : AgentPayload
        {
            if (!_agentleaveDataEncryptor.IsValid())
            {
                throw new ArgumentException("no server certificate available, please re-register this computer");
            }

            request.AgentType = _agent.AgentType;
            request.ComputerName = _agent.ComputerName;

            request.Domain = _agent.DomainName;
            request.Version = Version;
            request.OSVersion = OSVersion;

            var agentMessage = new AgentMessage()
            {
                AgentType = _agent.AgentType,
                ComputerName = _agent.ComputerName,
                Domain = _agent.DomainName,
                Thumbprint = _agentleaveDataEncryptor.ServerThumbprint
            };

            // attach payload to agentMessage
            _agentleaveDataEncryptor.AttachPayload(request, agentMessage);
            var httpResponse = Client.PostAsync(ServerUrl +  urlEndPoint, JsonContent.Create(agentMessage)).Result;

            return httpResponse.IsSuccessStatusCode;
        }

        /// <summary>
        /// Awaits only the POST; the first read of Version or OSVersion can still run the
        /// management query synchronously.
        /// </summary>
        public async Task<bool> SendMessageNoResponseAsync<TRequest>(string urlEndPoint, TRequest request) where TRequest : AgentPayload
        {
            if (!_agentleaveDataEncryptor.IsValid())
            {
                throw new ArgumentException("no server certificate available, please re-register this computer");
            }

            request.AgentType = _agent.AgentType;
            request.ComputerName = _agent.ComputerName;

            request.Domain = _agent.DomainName;
            request.Version = Version;
            request.OSVersion = OSVersion;

            var agentMessage = new AgentMessage()
            {
                AgentType = _agent.AgentType,
                ComputerName = _agent.ComputerName,
                Domain = _agent.DomainName,
                Thumbprint = _agentleaveDataEncryptor.ServerThumbprint
            };

            // attach payload to agentMessage
            _agentleaveDataEncryptor.AttachPayload(request, agentMessage);
            var httpResponse = await Client.PostAsync(ServerUrl +  urlEndPoint, JsonContent.Create(agentMessage));

            return httpResponse.IsSuccessStatusCode;
        }

        /// <summary>
        /// proxy method to utilise shared HttpClient, usefull for posting data to non server side PSP websites
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns>response content and HttpStatusCode</returns>
        public virtual HttpStatusCode PostMessage(string url, object content, out string responseContent, out string reasonPhrase, CancellationToken cancellationToken = default)
        {
            // Posts to an absolute URL with the same client and serializer options. Passing the
            // runtime type means members of a derived type are serialized too.
            var result = Client.PostAsync(url, JsonContent.Create(content, content.GetType(), null, DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions),
                cancellationToken).Result;

            responseContent = null;
            reasonPhrase = result.ReasonPhrase;

            // The body is read only for status 200; for any other status, responseContent stays
            // null and only the reason phrase is returned.
            if (result.StatusCode == HttpStatusCode.OK)
            {
                responseContent = result.Content.ReadAsStringAsync(cancellationToken).Result;
            }

            // leave it to the callee to handle bad response states, always.
            return result.StatusCode;
        }
        #endregion

        private readonly IAgent _agent;
        /// <summary>
        /// Supplies the validity check, the server thumbprint, payload attachment, reply
        /// verification and decryption, and certificate storage.
        /// </summary>
        private readonly IAgentDataEncryptor _agentleaveDataEncryptor;
        private readonly ILogger _logger;
    }
}
