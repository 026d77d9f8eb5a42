#region

using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Agents.Interfaces;
using WelbeRia.PowerSyncPro.Encryption;
using WelbeRia.PowerSyncPro.Serialization;
using Microsoft.Extensions.Logging;

#endregion

namespace WelbeRia.PowerSyncPro.Agents;

/// <summary>
///     Handles the registration process for an agent with the PowerSyncPro server.
/// </summary>
public class AgentRegistration : IAgentRegistration
{
    private const string DEREGISTERURL = "/Deregister";
    private const string UPDATEREGISTEREDDOMAINURL = "/UpdateRegisteredDomain";
    private const string SERVICEPATH = "/Agent";
    private const string REGISTERAGENTSERVICEURL = "/Register";
    private readonly ILogger _logger;
    private readonly IAgent _agent;
    private readonly IAgentApi _agentApi;
    private readonly IAgentDataEncryptor _agentDataEncryptor;
    private readonly ICertificateStoreProvider _certificateStoreProvider;
    private IAgentLogger? _agentLogger;

    /// <summary>
    ///     Initializes a new instance of the <see cref="AgentRegistration" /> class.
    /// </summary>
    /// <param name="logger">The logger factory used to create a logger instance.</param>
    /// <param name="agent">The agent instance being registered.</param>
    /// <param name="agentApi">The agent API instance for communication with the PowerSyncPro server.</param>
    /// <param name="agentDataEncryptor">The agent data encryptor used for encrypting data.</param>
    /// <param name="certificateStoreProvider">The certificate store provider for managing certificates.</param>
    public AgentRegistration(ILoggerFactory logger, IAgent agent, IAgentApi agentApi,
        IAgentDataEncryptor agentDataEncryptor, ICertificateStoreProvider certificateStoreProvider)
    {
        _logger = logger.CreateLogger(nameof(AgentRegistration));
        _agent = agent;
        _agentApi = agentApi;
        _agentDataEncryptor = agentDataEncryptor;
        _certificateStoreProvider = certificateStoreProvider;
    }

    /// <summary>
    ///     Gets or sets the agent logger for registration events.
    /// </summary>
    public IAgentLogger? AgentLogger
    {
        get => _agentLogger;
        set => _agentLogger = value;
    }

    /// <summary>
    ///     Determines whether the agent is already registered with the server.
    /// </summary>
    /// <returns>
    ///     <c>true</c> if the agent is currently registered and has valid certificates; otherwise, <c>false</c>.
    /// </returns>
    /// <remarks>
    ///     This method checks the certificate authentication settings and validates that the agent certificate
    ///     and server certificate are properly installed and accessible.
    /// </remarks>
    /// <example>
    ///     <code>
    ///     var registration = new AgentRegistration(logger, agent, agentApi, encryptor, store);
    ///     bool alreadyRegistered = registration.IsRegistered();
    ///     if (!alreadyRegistered)
    ///     {
    ///         registration.Register();
    ///     }
    ///     </code>
    /// </example>
    public bool IsRegistered()
    {
        // If an agent ID is still stored in the settings, we are not considered registered.
        if (_agent.Settings.GetValue(nameof(IGlobalSettings.AgentId)) is int and > 0) return false;

        // The UseCertificateAuthentication setting must be set to consider us registered.
        if (_agent.Settings.GetValue(nameof(GlobalSettings.UseCertificateAuthentication)) is not int
                useCertificateAuthentication || useCertificateAuthentication == 0)
        {
            return false;
        }

        // We need to check that the agent certificate is installed.
        // When an agent registers, both the server certificate and the agent certificate are installed in the agent's certificate store.

        var agentCertificateThumbprint =
            _agent.Settings.GetValue(nameof(GlobalSettings.AgentCertificateThumbprint)) as string;
        var serverCertificateThumbprint =
            _agent.Settings.GetValue(nameof(GlobalSettings.ServerCertificateThumbprint)) as string;

        if (agentCertificateThumbprint == null || serverCertificateThumbprint == null) return false;

        // Finding both certificates also loads them into the encryptor, so a true result leaves it
        // ready to sign and encrypt. Callers rely on this side effect, not only on the return
        // value.
        using var store = _certificateStoreProvider.GetStore();

        var agentCertificate =
            store.Certificates.Find(X509FindType.FindByThumbprint, agentCertificateThumbprint, false);
        if (agentCertificate.Count > 0)
            _agentDataEncryptor.SetAgentCertificate(agentCertificate[0]);
        else
        {
            _logger.LogError("Agent certificate not found in store.");
            return false;
        }

        var serverCertificate =
            store.Certificates.Find(X509FindType.FindByThumbprint, serverCertificateThumbprint, false);
        if (serverCertificate.Count > 0)
            _agentDataEncryptor.SetServerCertificate(serverCertificate[0]);
        else
        {
            _logger.LogError("Server certificate not found in store.");
            return false;
        }

        // The PowerSyncProKey setting is not needed once we are registered.
        _agent.Settings.DeleteKey(nameof(GlobalSettings.PowerSyncProKey));

        // A failed domain update makes the agent report as unregistered, even with valid
        // certificates. Register then treats it as new and tries a full registration.
        return UpdateRegisteredDomain();
    }

    private string GetServerUrl(string? serverUrl)
    {
        if (serverUrl == null)
            serverUrl = _agent.Settings.GetValue(nameof(GlobalSettings.PowerSyncProServerUrl)) is string url
                ? url
                : throw new ArgumentException("PowerSyncProServerUrl is not set in the settings.");

        return $"{serverUrl.TrimEnd('/')}{SERVICEPATH}{REGISTERAGENTSERVICEURL}";
    }

    /// <summary>
    ///     Registers the agent with the PowerSyncPro server.
    /// </summary>
    /// <param name="url">The URL of the PowerSyncPro server for registration. If not specified, uses the URL from settings.</param>
    /// <param name="throwOnError">
    ///     Whether to throw an exception if registration fails. If <c>false</c>, returns <c>false</c> on
    ///     failure.
    /// </param>
    /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
    /// <returns><c>true</c> if registration is successful; otherwise, <c>false</c>.</returns>
    /// <exception cref="AgentRegistrationException">
    ///     Thrown when registration fails and <paramref name="throwOnError" /> is
    ///     <c>true</c>.
    /// </exception>
    /// <remarks>
    ///     This method performs a complete registration process including certificate exchange and domain updates.
    ///     The agent must have a valid PowerSyncPro server URL configured either through parameters or settings.
    /// </remarks>
    /// <example>
    ///     <code>
    ///     try
    ///     {
    ///         bool success = agentRegistration.Register("https://sync.example", throwOnError: true);
    ///         if (success)
    ///         {
    ///             Console.WriteLine("Agent successfully registered.");
    ///         }
    ///     }
    ///     catch (AgentRegistrationException ex)
    ///     {
    ///         Console.WriteLine($"Registration failed: {ex.Message} (Reason: {ex.Reason})");
    ///     }
    ///     </code>
    /// </example>
    public bool Register(string? url = null, bool throwOnError = false,
        CancellationToken cancellationToken = default)
    {
        var success = false;

        try
        {
            // When already registered, IsRegistered has just run UpdateRegisteredDomain and
            // cleared the RequiresDomainUpdate flag, so this second call finds no flag and returns
            // true without contacting the server.
            if (IsRegistered()) return UpdateRegisteredDomain();

            // The domain must be loaded before the handshake, because the initial DTO carries
            // DomainName and DecryptPayload uses ComputerName + DomainName to decrypt the server's
            // reply.
            if (!LoadDomain()) return false;

            // This throws ArgumentException when no URL is given and none is stored. The catch
            // below logs it and rethrows only when throwOnError is set.
            url = GetServerUrl(url);

            success = RegisterAgent(url, throwOnError, cancellationToken);

            return success;
        }
        catch (AggregateException ae)
        {
            // A cancelled registration returns false even when throwOnError is true, so callers
            // can't tell a cancellation from an ordinary failure by exception.
            if (ae.InnerException is TaskCanceledException)
                // The operation was cancelled.
                return false;

            _logger.LogError(ae, "An error occurred during agent registration.");
            if (throwOnError)
                throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred during agent registration.");
            if (throwOnError)
                throw;
        }

        if (!success && throwOnError)
            throw new AgentRegistrationException("Registration failed.", AgentRegistrationFailureReason.Other);

        return false;
    }

    private bool RegisterAgent(string url, bool throwOnError = false,
        CancellationToken cancellationToken = default)
    {
        var psk = _agent.Settings.GetValue(nameof(GlobalSettings.PowerSyncProKey)) as string;
        if (psk == null)
        {
            _logger.LogError("PowerSyncProKey is not set in the settings.");
            if (throwOnError)
                throw new AgentRegistrationException("PowerSyncProKey is not set in the settings.",
                    AgentRegistrationFailureReason.PSKMissing);
            return false;
        }

        var regDto = GetInitialRegisterDto(url, psk, cancellationToken);
        if (regDto == null || regDto.Step == RegistrationStep.Fail)
        {
            _logger.LogError("Registration failed. Reason: {Reason}", regDto?.Message ?? "Unknown");
            if (throwOnError)
                throw new AgentRegistrationException("Registration failed. Reason: " + (regDto?.Message ?? "Unknown"),
                    AgentRegistrationFailureReason.Registration);
            return false;
        }

        regDto = SendAgentCertificateRequest(regDto, url, psk);
        if (regDto == null)
        {
            _logger.LogError("Registration failed while exchanging certificates. Reason: {Reason}",
                regDto?.Message ?? "Unknown");
            if (throwOnError)
                throw new AgentRegistrationException(
                    "Registration failed. Exchanging certificates: " + (regDto?.Message ?? "Unknown"),
                    AgentRegistrationFailureReason.Certificate);
            return false;
        }

        if (VerifySignedRegistration(regDto, out var signedRegistration))
        {
            // All good! We are registered.
            // We should have the agent certificate and the server certificate installed.
            _agent.AgentId = signedRegistration.AgentId;
            // Order matters. UseCertificateAuthentication is set and AgentId is removed only after
            // the server confirmed Success, and IsRegistered needs both to return true. The PSK is
            // kept until here so a failed attempt can be retried.
            _agent.Settings.SetValue(nameof(GlobalSettings.UseCertificateAuthentication), true);

            // The pre-shared key is dropped once certificates take over. A later registration
            // would need a new key to be provisioned.
            _agent.Settings.DeleteKey(nameof(GlobalSettings.PowerSyncProKey));
            _agent.Settings.DeleteKey(nameof(IGlobalSettings.AgentId));
            _logger.LogInformation("Agent registered successfully.");
            return true;
        }

        if (throwOnError)
            throw new AgentRegistrationException("Registration failed. Reason: Confirmation failed.",
                AgentRegistrationFailureReason.Confirmation);
        return false;
    }


    /// <summary>
    ///     Deregisters the agent from the PowerSyncPro server.
    /// </summary>
    /// <returns><c>true</c> if deregistration is successful; otherwise, <c>false</c>.</returns>
    /// <exception cref="AgentRegistrationException">Thrown when deregistration fails.</exception>
    /// <remarks>
    ///     This method sends a deregistration request to the server and removes local agent certificates.
    ///     If the agent was not previously registered, the method returns <c>true</c> immediately.
    /// </remarks>
    /// <example>
    ///     <code>
    ///     if (agentRegistration.IsRegistered())
    ///     {
    ///         bool success = agentRegistration.Deregister();
    ///         Console.WriteLine(success ? "Agent deregistered." : "Deregistration failed.");
    ///     }
    ///     </code>
    /// </example>
    public bool Deregister()
    {
        if (IsRegistered())
        {
            var dto = new DeregisterAgentPayload();
            var ok = false;

            try
            {
                ok = _agentApi
                    .SendMessage<DeregisterResultPayload, DeregisterAgentPayload>(DEREGISTERURL, dto,
                        CancellationToken.None).Succeeded;
            }
            catch (Exception ex)
            {
                // if we have a reason "AgentNotFoundException" or "SignatureVerificationFailedException", then we can assume thet the agent does not exist on the server.
                if (ex.Message.Equals(nameof(AgentNotFoundException), StringComparison.OrdinalIgnoreCase) ||
                    ex.Message.Equals(nameof(SignatureVerificationFailedException), StringComparison.OrdinalIgnoreCase))
                    ok = true; // Fake it.
            }

            if (ok)
            {
                // With this flag false, IsRegistered returns false from now on, so a repeated
                // Deregister returns true without calling the server.
                _agent.Settings.SetValue(nameof(GlobalSettings.UseCertificateAuthentication), false);
                _agentDataEncryptor.RemoveCertificates();
            }

            return ok;
        }

        // An agent that isn't registered counts as already deregistered.
        return true;
    }


    private bool LoadDomain()
    {
        // Do we have a new domain name to update?
        var requiresDomainUpdate =
            _agent.Settings.GetValue(nameof(IGlobalSettings.RequiresDomainUpdate)) is int ruvalue and > 0;

        // The RequiresDomainUpdate flag is cleared only after the domain loads, so a failed load
        // is retried on the next Register.
        if (!_agent.EnsureDomainLoaded(requiresDomainUpdate)) return false;

        _agent.Settings.DeleteKey(nameof(IGlobalSettings.RequiresDomainUpdate));

        return true;
    }

    private bool UpdateRegisteredDomain()
    {
        // Do we have a new domain name to send to the server?
        if (_agent.Settings.GetValue(nameof(IGlobalSettings.RequiresDomainUpdate)) is int and > 0)
        {
            var domain = _agent.GetDomain();
            // An empty domain, or one equal to the current DomainName, needs no server call. In
            // that case the flag is cleared below as if the update succeeded.
            if (domain != string.Empty && domain != _agent.DomainName)
            {
                try
                {
                    var result = _agentApi
                        .SendMessage<UpdateRegisteredDomainResultPayload, UpdateRegisteredDomainPayload>(
                            UPDATEREGISTEREDDOMAINURL, new UpdateRegisteredDomainPayload { NewDomain = domain },
                            CancellationToken.None);
                    if (result.Succeeded)
                    {
                        // The local domain is reloaded only after the server has accepted the new
                        // name. This keeps the two from diverging.
                        _agent.EnsureDomainLoaded(true);
                    }
                    else
                    {
                        _logger.LogError("Failed to update the registered domain: " + result.ErrorMessage);
                        AgentLogger?.LogError("Failed to update the registered domain: " + result.ErrorMessage);
                        // The return comes before the DeleteKey below, so the flag survives and
                        // the update is retried on the next check.
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Failed to update the registered domain: " + ex.Message);
                    AgentLogger?.LogError("Failed to update the registered domain: " + ex.Message);
                    return false;
                }
            }
        }

        _agent.Settings.DeleteKey(nameof(IGlobalSettings.RequiresDomainUpdate));

        return true;
    }


    private RegisterAgentDto? GetInitialRegisterDto(string url, string psk,
        CancellationToken cancellationToken = default)
    {
        var registerPayload = JsonSerializer.Serialize(new EncryptedRegisterAgentDto
        {
            Domain = _agent.DomainName,
            MachineName = _agent.ComputerName,
            AgentType = _agent.AgentType,
            Step = RegistrationStep.Initial,
            OSVersion = _agentApi.OSVersion,
            Version = _agentApi.Version
        }, DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions);

        // The JSON is encrypted with the PSK. The plain fields are repeated in the outer DTO,
        // presumably so the server can pick the agent before decrypting.
        var registerPayloadString = registerPayload;

        // Encrypt the dto using the PSK.
        var encryptedPayload = EncryptPayload(psk, registerPayloadString);

        // Now the dto.
        var registerAgentDto = new RegisterAgentDto
        {
            Step = RegistrationStep.Initial,
            Payload = encryptedPayload,
            Version = _agentApi.Version,
            Domain = _agent.DomainName,
            MachineName = _agent.ComputerName,
            AgentType = _agent.AgentType
        };


        // Make a POST call to the server.

        if (_agentApi.PostMessage(url, registerAgentDto, out var postData, out var message,
                cancellationToken) != HttpStatusCode.OK)
        {
            _logger.LogError("Initial agent registration failed. Reason: {Reason}", message);
            return null;
        }

        // Now we need to decypher the payload response.

        return JsonSerializer.Deserialize<RegisterAgentDto>(postData,
            DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions);
    }

    private string EncryptPayload(string psk, string stringObject)
    {
        try
        {
            // The encrypted bytes are base64-encoded so they fit in a JSON string field. Any
            // encryption error is wrapped as InvalidOperationException.
            return Convert.ToBase64String(EncryptionHelper.Encrypt(stringObject, psk));
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Failed to encrypt payload.", ex);
        }
    }

    /// <summary>
    /// The extra argument ComputerName + DomainName must match what the server used. A changed
    /// machine or domain name makes decryption fail.
    /// </summary>
    private EncryptedRegisterAgentDto DecryptPayload(RegisterAgentDto dto, string psk)
    {
        // Decrypt the payload.
        using var decryptedPayload = EncryptionHelper.Decrypt(Convert.FromBase64String(dto.Payload), psk,
            _agent.ComputerName + _agent.DomainName);

        return JsonSerializer.Deserialize<EncryptedRegisterAgentDto>(decryptedPayload,
            DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions);
    }


    private byte[] GetClientCertificateData()
    {
        // Create a new certificate and install it in the agent's certificate store.
        // This certificate will be used to verify the server's signature and validate the agent.
        // We'll call our certificate PSP, followed by our Agent Type without spaces.

        using var store = _certificateStoreProvider.GetStore();

        X509Certificate2? cert = null;

        // The subject is "CN=PSP " plus the agent type name with its spaces removed. This gives
        // one fixed name per agent type, so a later registration finds and reuses the same
        // certificate.
        var keyName = @"CN=PSP " + _agent.AgentType.GetName().Replace(" ", string.Empty);
        var matchedCerts = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, keyName, false);
        if (matchedCerts.Count > 0) cert = matchedCerts[0];

        // A certificate found without a private key can't sign, so a new one replaces it. The new
        // certificate is valid for one year from now.
        if (cert == null || !cert.HasPrivateKey)
        {
            using var rsa = RSA.Create(2048);
            var req = new CertificateRequest(keyName, rsa, HashAlgorithmName.SHA256,
                RSASignaturePadding.Pss);
            cert = req.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(1));
            var keyStorageFlags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet;
            // The certificate goes through a PFX round trip with MachineKeySet | PersistKeySet so
            // its private key is stored in the machine key store. Without this, the key of a
            // CreateSelfSigned certificate wouldn't persist once the certificate was added to the
            // store.
            cert = new X509Certificate2(cert.Export(X509ContentType.Pfx, string.Empty), string.Empty,
                keyStorageFlags);
            store.Add(cert);
        }

        // IsRegistered later looks the certificate up by this thumbprint.
        _agent.Settings.SetValue(nameof(GlobalSettings.AgentCertificateThumbprint), cert.Thumbprint);
        _agentDataEncryptor.SetAgentCertificate(cert);

        // Only the public part (DER) is exported, so the private key never goes to the server.
        return cert.Export(X509ContentType.Cert);
    }

    private RegisterAgentDto? SendAgentCertificateRequest(RegisterAgentDto regDto, string url, string psk)
    {
        var encryptedDto = DecryptPayload(regDto, psk);
        // Both the outer step and the decrypted step must be Confirmed. A reply whose inner
        // step differs is rejected as an exception, which Register catches.
        if (encryptedDto.Step != regDto.Step || encryptedDto.Step != RegistrationStep.Confirmed)
            throw new Exception("Initial step mismatch.");

        // The server certificate is stored before the reply is built. AttachPayload and the final
        // verification both need it.
        _agentDataEncryptor.StoreServerCertificate(encryptedDto.Certificate);

        var rD = new EncryptedRegisterAgentDto
        {
            Domain = _agent.DomainName,
            MachineName = _agent.ComputerName,
            AgentType = _agent.AgentType,
            Step = RegistrationStep.AgentConfirmed,
            Version = _agentApi.Version,
            OSVersion = _agentApi.OSVersion,
            Certificate = GetClientCertificateData()
        };

        var dto = new RegisterAgentDto
        {
            Step = RegistrationStep.AgentConfirmed,
            Domain = _agent.DomainName,
            MachineName = _agent.ComputerName,
            AgentType = _agent.AgentType,
            Version = _agentApi.Version
        };

        // Put the signed and encrypted data into the factory dto.
        _agentDataEncryptor.AttachPayload(rD, dto);

        // Another POST call.

        if (_agentApi.PostMessage(url, dto, out var postData, out var message) != HttpStatusCode.OK)
        {
            _logger.LogError("Initial agent registration failed. Reason: {Reason}", message);
            return null;
        }

        // Now we need to decypher the payload response.
        return JsonSerializer.Deserialize<RegisterAgentDto>(postData,
            DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions);
    }

    private bool VerifySignedRegistration(RegisterAgentDto regDto, out EncryptedRegisterAgentDto signedDto)
    {
        // This check needs the server certificate stored during the certificate exchange.
        if (!_agentDataEncryptor.VerifyAndDecryptData(regDto, out var b64d))
        {
            _logger.LogError("Confirmation failed. Reason: Invalid signature or could not decrypt.");
            signedDto = null!;
            return false;
        }

        signedDto = JsonSerializer.Deserialize<EncryptedRegisterAgentDto>(Encoding.UTF8.GetString(b64d),
            DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions);

        // A correctly signed reply still counts as a failure unless its step is Complete.
        return signedDto.Step == RegistrationStep.Complete;
    }
}

/// <summary>
///     Represents an exception that occurs during agent registration with a reason code.
/// </summary>
public class AgentRegistrationException : Exception
{
    /// <summary>
    /// The reason code lets callers tell failure kinds apart, such as PSKMissing, Registration,
    /// Certificate and Confirmation, without parsing the message.
    /// </summary>
    private readonly AgentRegistrationFailureReason _reason;

    /// <summary>
    ///     Initializes a new instance of the <see cref="AgentRegistrationException" /> class.
    /// </summary>
    /// <param name="message">The error message that explains the registration failure.</param>
    /// <param name="reason">The specific reason for the registration failure.</param>
    public AgentRegistrationException(string message, AgentRegistrationFailureReason reason)
        : base(message)
    {
        _reason = reason;
    }

    /// <summary>
    ///     Gets the specific reason for the registration failure.
    /// </summary>
    /// <value>An <see cref="AgentRegistrationFailureReason" /> value indicating why the registration failed.</value>
    public AgentRegistrationFailureReason Reason => _reason;
}
