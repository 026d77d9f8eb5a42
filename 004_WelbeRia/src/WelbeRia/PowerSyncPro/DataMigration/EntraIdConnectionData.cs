/*
 * Holds the settings for connecting to an Entra ID tenant: tenant and client ids, a client secret
 * or a certificate with its password, the domain, and an admin account.
 */
namespace WelbeRia.PowerSyncPro.DataMigration;

/// <summary>
/// Parameter order differs from property order, with domainName before clientCert, so positional
/// callers must follow this list.
/// </summary>
public class EntraIdConnectionData(
    string azureTenantId,
    string clientId,
    string clientSecret,
    string domainName,
    byte[] clientCert,
    string clientCertPassword,
    string adminEmail,
    string adminPassword)
{
    public string               AzureTenantId           { get; set; } = azureTenantId;
    public string               ClientId                { get; set; } = clientId;
    public string               ClientSecret            { get; set; } = clientSecret;
    public byte[]               ClientCert              { get; set; } = clientCert;
    public string               ClientCertPassword      { get; set; } = clientCertPassword;
    public string               DomainName              { get; set; } = domainName;
    public string               AdminEmail              { get; set; } = adminEmail;
    public string               AdminPassword           { get; set; } = adminPassword;
}
