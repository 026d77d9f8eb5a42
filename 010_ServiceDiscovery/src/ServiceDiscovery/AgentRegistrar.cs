/*
 * Registers this agent with a server in a two-step handshake, and can later undo that
 * registration. TryConnect first asks CanRun whether a completed registration, with both
 * certificates present in the store, is already recorded. If not, it applies any pending domain
 * change, builds the register URL and runs PerformRegister. PerformRegister sends a PSK-encrypted
 * first payload, decrypts the reply, installs the server key, sends a self-signed agent
 * certificate and verifies the signed confirmation. The identity's Registry is the shared state,
 * and its keys PSK, RegisterComplete, ForceRegister, AgentCertificate, ServerCertificate and
 * UpdateRegisteredDomain steer each step.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace ServiceDiscovery
{
    public class AgentRegistrar : IAgentHost
    {
        private readonly ILogger _logger;
        private readonly IAgentIdentity _Identity;
        private readonly IApiClient _ApiClient;
        private readonly ICryptoProvider _CryptoProvider;
        private readonly ICertStoreProvider _CertStoreProvider;
        /// <summary>
        /// Optional sink set through AgentLogger; DomainCheck null-checks it before passing failure
        /// messages to CleanUp.
        /// </summary>
        private IConnectionCleaner _agentLogger;

        public AgentRegistrar(ILoggerFactory LoggerFactory, 
                              IAgentIdentity Identity,
                              IApiClient ApiClient,
                              ICryptoProvider CryptoProvider, 
                              ICertStoreProvider CertStoreProvider)
        {
            // All log output from this class goes under this category name.
            _logger = LoggerFactory.CreateLogger("Agent Registration");
            _Identity = Identity;
            _ApiClient = ApiClient;
            _CryptoProvider = CryptoProvider;
            _CertStoreProvider = CertStoreProvider;
        }

        public IConnectionCleaner AgentLogger { get => _agentLogger; set => _agentLogger = value; }

        /// <summary>
        /// Returns true only when ForceRegister is not set, RegisterComplete is non-zero, both
        /// thumbprints are stored and both are found in the store, and DomainCheck passes. For
        /// example, ForceRegister=1 returns false at once, even with RegisterComplete=1. Along the
        /// way it adds the agent certificate to the crypto provider, removes the server certificate
        /// from it, and deletes the PSK.
        /// </summary>
        public bool CanRun()
        {
            // Because of the "as int?" cast, a missing value or one stored as another type reads
            // as 0.
            if ((_Identity.Registry.GetOrDefault("ForceRegister") as int?).GetValueOrDefault(0) > 0) return false;
            if ((_Identity.Registry.GetOrDefault("RegisterComplete") as int?).GetValueOrDefault(0) == 0) return false;
            var agentCertificate = _Identity.Registry.GetOrDefault("AgentCertificate") as string;
            var serverCertificate = _Identity.Registry.GetOrDefault("ServerCertificate") as string;
            if (agentCertificate is null || serverCertificate is null) return false;
            using var store = _CertStoreProvider.OpenStore();
            // With validOnly false, an expired or untrusted certificate still matches its
            // thumbprint.
            var certs = store.Certificates.Find(X509FindType.FindByThumbprint, agentCertificate, validOnly: false);
            if (certs.Count > 0)
            {
                _CryptoProvider.AddCertificate(certs[0]);
            }
            else
            {
                _logger.LogError("Agent Certificate could not be found");
                return false;
            }
            certs = store.Certificates.Find(X509FindType.FindByThumbprint, serverCertificate, validOnly: false);
            if (certs.Count > 0)
            {
                _CryptoProvider.RemoveCertificate(certs[0]);
            }
            else
            {
                _logger.LogError("Server Certificate could not be found");
                return false;
            }
            // The PSK is needed only for the first registration, so it is dropped once the stored
            // certificates check out.
            _Identity.Registry.Remove("PSK");
            return DomainCheck();
        }

        /// <summary>
        /// A null URL falls back to the Registry's URL value and throws ArgumentException if that
        /// is absent. A trailing slash is trimmed first, so "base/" and "base" both become
        /// "base/register".
        /// </summary>
        private string GetRegisterURL(string URL)
        {
            if (URL == null)
            {
                if (_Identity.Registry.GetOrDefault("URL") is string setURL)
                    URL = setURL;
                else
                    throw new ArgumentException("No URL has been given");
            }
            return URL.TrimEnd('/') + "/register";
        }
        /// <summary>
        /// With ThrowError false, every failure returns false. With it true, errors are logged and
        /// rethrown, except an AggregateException wrapping a TaskCanceledException, which always
        /// returns false.
        /// </summary>
        public bool TryConnect(string URL = null, bool ThrowError = false, CancellationToken cancellationToken = new CancellationToken())
        {
            bool result = false;
            try
            {
                if (CanRun())
                    return DomainCheck();

                // Registration is not attempted while a pending domain change cannot be applied.
                if (!CheckForDomainChange())
                    return false;

                URL = GetRegisterURL(URL);

                result = PerformRegister(URL, ThrowError, cancellationToken);

                return result;
            }
            catch (AggregateException e)
            {
                if (e.InnerException is TaskCanceledException)
                    return false;

                _logger.LogError(e, "Error trying to register agent");
                if (ThrowError)
                    throw;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error trying to register agent");
                if (ThrowError)
                    throw;
            }

            if (!result && ThrowError)
                throw new RegistryException("Unknown error registering agent", ConnectionState.Faulted);
            // Reached only after an exception was caught and logged with ThrowError false.
            return false;
        }

        /// <summary>
        /// The ConnectionState attached to each RegistryException shows how far the handshake got:
        /// Idle when there is no PSK, Connecting when the first call fails, Connected when the
        /// certificate call fails, and Disconnecting when confirmation fails.
        /// </summary>
        private bool PerformRegister(string URL, bool ThrowError = false, CancellationToken cancellationToken = new CancellationToken())
        {
            // Perform Attended Register using sharedKey PSK
            if (_Identity.Registry.GetOrDefault("PSK") is not string psk)
            {
                _logger.LogError("No psk is provided to the agent");
                if (ThrowError)
                    throw new RegistryException("No psk is provided to the agent", ConnectionState.Idle);
                return false;
            }

            var rtn = DoInitialRegister(URL, psk, cancellationToken);

            // A reply with status Unknown is treated the same as no reply at all.
            if (rtn == null || rtn.StatusCode == ResponseMessageEnum.Unknown)
            {
                _logger.LogError("Failed to complete initial register call: {reason}", rtn?.Reason ?? "Unknown Reason");
                if (ThrowError)
                    throw new RegistryException("Failed to complete initial register call: " + (rtn?.Reason ?? "Unknown Reason"), ConnectionState.Connecting);
                return false;
            }

            // Perform Attended Register using cert
            rtn = DoSetCertificateRegister(rtn, URL, psk);

            if (rtn == null)
            {
                _logger.LogError("Failed to complete certificate register call: {reason}", rtn?.Reason ?? "Unknown Reason");
                if (ThrowError)
                    throw new RegistryException("Failed to complete certificate register call: " + (rtn?.Reason ?? "Unknown Reason"), ConnectionState.Connected);
                return false;
            }

            // Validate certificate confirmation
            if (TryValidateDocument(rtn, out var registerConfirm))
            {
                _Identity.AgentId = registerConfirm.AgentId;
                _Identity.Registry.AddOrUpdate("RegisterComplete", true);
                _Identity.Registry.Remove("PSK");
                _Identity.Registry.Remove("ForceRegister");
                _logger.LogInformation("Registration successful");
                return true;
            }

            if (ThrowError)
                throw new RegistryException("Validation Confirmation failure", ConnectionState.Disconnecting);
            return false;
        }

        /// <summary>
        /// Passes whether UpdateRegisteredDomain is above 0 to ApplyChanges. The flag is removed
        /// only when ApplyChanges returns true, so a failed apply leaves it for the next attempt.
        /// </summary>
        private bool CheckForDomainChange()
        {
            var respond = _Identity.Registry.GetOrDefault("UpdateRegisteredDomain") as int?;
            if (!_Identity.ApplyChanges(respond.GetValueOrDefault() > 0))
                return false;

            _Identity.Registry.Remove("UpdateRegisteredDomain");
            return true;
        }

        /// <summary>
        /// Acts only when UpdateRegisteredDomain is above 0. No server call is made when the
        /// display name is WORKGROUP or equals AgentUniqueId. A failed or throwing call is logged,
        /// passed to AgentLogger, and returns false with the flag kept. In every other case the
        /// flag is removed and true returned.
        /// </summary>
        private bool DomainCheck()
        {
            if ((_Identity.Registry.GetOrDefault("UpdateRegisteredDomain") as int?).GetValueOrDefault() > 0)
            {
                var domain = _Identity.GetDisplayName();

                if (domain != "WORKGROUP" && domain != _Identity.AgentUniqueId)
                {
                    try
                    {
                        var DomainData = new UpdateDomainRequest();

                        DomainData.Domain = domain;
                        // The default token means this call cannot be cancelled.
                        var result = _ApiClient.PostJson<UpdateDomainResponse, UpdateDomainRequest>("/UpdateRegisteredDomain", DomainData, default);

                        if (result.Success)
                            _Identity.ApplyChanges(true);
                        else
                        {
                            _logger.LogError("Error updating domain: " + result.Message);
                            AgentLogger?.CleanUp("Error updating domain: " + result.Message);
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("Error updating domain: " + e.Message);
                        AgentLogger?.CleanUp("Error updating domain: " + e.Message);
                        return false;
                    }
                }
            }
            _Identity.Registry.Remove("UpdateRegisteredDomain");
            return true;
        }

        /// <summary>
        /// The inner payload, with status Initial and the client's auth token and base URL, is
        /// serialized and encrypted with the PSK. The outer message carries the identity fields in
        /// plain form next to Encoded. Any non-OK status returns null, which PerformRegister
        /// reports as a failed initial call.
        /// </summary>
        private RegisterMessage DoInitialRegister(string URL, string psk, CancellationToken cancellationToken = new CancellationToken())
        {
            var registerData = new RegisterPayload();

            registerData.AgentUniqueId = _Identity.AgentUniqueId;
            registerData.HostName = _Identity.HostName;
            registerData.AgentType = _Identity.AgentType;
            registerData.StatusCode = ResponseMessageEnum.Initial;
            registerData.AuthToken = _ApiClient.AuthToken;
            registerData.BaseUrl = _ApiClient.BaseUrl;

            var registerString = JsonSerializer.Serialize<RegisterPayload>(registerData, JsonOptions.Default);
            var encodedMessage = SignEncryptString(psk, registerString);

            var registerDocument = new RegisterMessage();
            registerDocument.StatusCode = ResponseMessageEnum.Initial;
            registerDocument.Encoded = encodedMessage;
            registerDocument.BaseUrl = _ApiClient.BaseUrl;
            registerDocument.AgentUniqueId = _Identity.AgentUniqueId;
            registerDocument.HostName = _Identity.HostName;
            registerDocument.AgentType = _Identity.AgentType;

            if (_ApiClient.SendRequest(URL, registerDocument, out var responseBody, out var responseMessage, cancellationToken) != HttpStatusCode.OK)
            {
                _logger.LogError("Unsuccessful response from the server: {code}", responseMessage);
                return null;
            }
            return JsonSerializer.Deserialize<RegisterMessage>(responseBody, JsonOptions.Default);
        }

        /// <summary>
        /// Any encryption failure is rethrown as InvalidOperationException, which TryConnect
        /// catches and logs.
        /// </summary>
        private string SignEncryptString(string psk, string registerString)
        {
            try
            {
                return Convert.ToBase64String(RsaOperations.Encrypt(registerString, psk, MachineName2.Value));
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Unable to encrypt initial registration process, check psk is valid. ", ex);
            }
        }

        /// <summary>
        /// Reverses the base64 step and decrypts with the PSK plus HostName joined to
        /// AgentUniqueId, then deserializes straight from the decrypt stream.
        /// </summary>
        private RegisterPayload DecryptResponse(RegisterMessage psDoc, string psk)
        {
            using var stream = RsaOperations.CreateDecryptStream(Convert.FromBase64String(psDoc.Encoded), psk, _Identity.HostName + _Identity.AgentUniqueId);
            return JsonSerializer.Deserialize<RegisterPayload>(stream, JsonOptions.Default);
        }

        /// <summary>
        /// Uses the first store certificate whose subject matches, otherwise
        /// ClientCertificate.Certificate. A new certificate is made only when neither exists or the
        /// chosen one has no private key. The thumbprint saved under AgentCertificate is what
        /// CanRun later looks up. The returned bytes hold only the public certificate.
        /// </summary>
        private byte[] GetSelfCert()
        {
            using var store = _CertStoreProvider.OpenStore();
            var agentCert = ClientCertificate.Certificate;

            // The subject is a fixed prefix plus the agent type's name with spaces removed, so a
            // name "A B" ends in "AB".
            var findSubject = "cn=PowerSyncPro " + AgentNames.GetName(_Identity.AgentType).Replace(" ", string.Empty);
            var certCollection = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, findSubject, validOnly: false);
            if (certCollection.Count > 0)
                agentCert = certCollection[0];

            if (agentCert == null || !agentCert.HasPrivateKey)
            {
                using (var rsa = RSA.Create(2048))
                {
                    var request = new CertificateRequest(
                        findSubject,
                        rsa,
                        HashAlgorithmName.SHA256,
                        RSASignaturePadding.Pss);
                    // The new certificate is 2048-bit RSA with SHA-256 and PSS padding, valid for
                    // one year from now.
                    agentCert = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(1));
                    // Round-tripping through PFX with MachineKeySet and PersistKeySet stores the
                    // private key in the machine key store, so it remains usable after the RSA
                    // object is disposed.
                    agentCert = new X509Certificate2(agentCert.Export(X509ContentType.Pfx, ""), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                    store.Add(agentCert);
                }
            }

            _Identity.Registry.AddOrUpdate("AgentCertificate", agentCert.Thumbprint);
            _CryptoProvider.AddCertificate(agentCert);

            return agentCert.Export(X509ContentType.Cert);
        }

        /// <summary>
        /// The decrypted reply must carry status NextStep both inside the encrypted payload and on
        /// the outer message. Otherwise it throws, and TryConnect catches and logs the exception.
        /// The certificate in that reply becomes the crypto provider's key before the agent
        /// certificate is built and sent.
        /// </summary>
        private RegisterMessage DoSetCertificateRegister(RegisterMessage preRegisterResponsePSDocument, string URL, string psk)
        {
            var preRegisterResponse = DecryptResponse(preRegisterResponsePSDocument, psk);

            if (preRegisterResponse.StatusCode != preRegisterResponsePSDocument.StatusCode || preRegisterResponse.StatusCode != ResponseMessageEnum.NextStep)
                throw new Exception("Response does not meet expected step");

            _CryptoProvider.SetKey(preRegisterResponse.Certificate);

            var registerData = new RegisterPayload();

            registerData.AgentUniqueId = _Identity.AgentUniqueId;
            registerData.HostName = _Identity.HostName;
            registerData.AgentType = _Identity.AgentType;
            registerData.StatusCode = ResponseMessageEnum.CertReady;
            registerData.BaseUrl = _ApiClient.BaseUrl;
            registerData.AuthToken = _ApiClient.AuthToken;
            registerData.Certificate = GetSelfCert();

            var phoneHome = new RegisterMessage();

            phoneHome.StatusCode = ResponseMessageEnum.CertReady;
            phoneHome.AgentUniqueId = _Identity.AgentUniqueId;
            phoneHome.HostName = _Identity.HostName;
            phoneHome.AgentType = _Identity.AgentType;
            phoneHome.BaseUrl = _ApiClient.BaseUrl;

            // phoneHome is sent after Persist has handled it, so whatever Persist writes into it
            // reaches the server with the CertReady payload.
            _CryptoProvider.Persist<RegisterPayload, RegisterMessage>(registerData, phoneHome);

            RegisterMessage certificatePsDoc = phoneHome;

            // No cancellation token is passed here, so this step runs even after the caller's
            // token is cancelled.
            if (_ApiClient.SendRequest(URL, certificatePsDoc, out var responseBody, out var responseMessage, default) != HttpStatusCode.OK)
            {
                _logger.LogError("Unsuccessful response from the server: {code}", responseMessage);
                return null;
            }

            return JsonSerializer.Deserialize<RegisterMessage>(responseBody, JsonOptions.Default);
        }

        /// <summary>
        /// The crypto provider checks the signature and yields the signed bytes, which are read as
        /// UTF-8 JSON. The result is true only for status Complete, and document is null when the
        /// signature fails.
        /// </summary>
        private bool TryValidateDocument(RegisterMessage signedPSDocument, out RegisterPayload document)
        {
            if (!_CryptoProvider.VerifyTyped<RegisterMessage>(signedPSDocument, out var signedDocument))
            {
                _logger.LogError("Confirmation of register message failed signature check");
                document = null;
                return false;
            }

            document = JsonSerializer.Deserialize<RegisterPayload>(Encoding.UTF8.GetString(signedDocument), JsonOptions.Default);
            if (document.StatusCode == ResponseMessageEnum.Complete)
                return document.StatusCode == ResponseMessageEnum.Complete;

            return false;
        }

        /// <summary>
        /// When CanRun is false, the agent counts as already deregistered and true is returned.
        /// Otherwise it posts /Deregister. An exception whose message is exactly "Agent not
        /// registered" or "Agent not found", ignoring case, counts as success, and any other
        /// exception gives false.
        /// </summary>
        public bool IsOnline()
        {
            if (CanRun())
            {
                var deregisterDocument = new DeregisterRequest();
                var result = false;

                try
                {
                    result = _ApiClient.PostJson<DeregisterResponse, DeregisterRequest>("/Deregister", deregisterDocument, default).Success;
                }
                catch (Exception ex)
                {
                    if (ex.Message.Equals("Agent not registered", StringComparison.OrdinalIgnoreCase)
                        || ex.Message.Equals("Agent not found", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only no registered error allowed through
                        result = true;
                    }
                }

                // Only a successful deregister marks registration incomplete and resets the crypto
                // provider's state.
                if (result)
                {
                    _Identity.Registry.AddOrUpdate("RegisterComplete", false);
                    _CryptoProvider.Reset();
                }

                return result;
            }
            return true; // return true if is deregistered already
        }
    }
}
