namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;

/// <summary>
/// Checks the server's certificate and host name before an SSL bind; throws when they don't hold.
/// </summary>
public interface IServerValidator
{
    void VerifyServerCertificateAndHostName(string server, int port);
}
