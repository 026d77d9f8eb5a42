namespace DirectorySync
{
    /// <summary>
    /// ClientSecret, ClientCert, AdminEmail and AdminPassword may be null, and no combination of
    /// them is checked here. The certificate array is stored by reference, so later changes to the
    /// caller's array show here. DomainName accepts null after construction.
    /// </summary>
    public class AzureAppCredentials(
                string azureTenantId,
                string clientId,
                string? clientSecret,
                string domainName,
                byte[]? clientCert,
                string clientCertPassword,
                string? adminEmail,
                string? adminPassword)
    {
        /// <summary>
        /// The ID of the tenant in Azure.
        /// </summary>
        public string AzureTenantId { get; set; } = azureTenantId;

        /// <summary>
        /// The client ID of the target application.
        /// </summary>
        public string ClientId { get; set; } = clientId;

        /// <summary>
        /// The client secret of the target application.
        /// </summary>
        public string? ClientSecret { get; set; } = clientSecret;

        /// <summary>
        /// The client certificate of the target application.
        /// </summary>
        public byte[]? ClientCert { get; set; } = clientCert;

        /// <summary>
        /// The password for the client certificate.
        /// </summary>
        public string ClientCertPassword { get; set; } = clientCertPassword;

        /// <summary>
        /// The target tenant domain.
        /// </summary>
        public string? DomainName { get; set; } = domainName;

        /// <summary>
        /// Admin email used for authentication.
        /// </summary>
        public string? AdminEmail { get; set; } = adminEmail;

        /// <summary>
        /// Admin password used for authentication.
        /// </summary>
        public string? AdminPassword { get; set; } = adminPassword;
    }
}
