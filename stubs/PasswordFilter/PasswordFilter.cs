// Stand-in for the domain controller's password filter (a native DLL loaded by the local security
// authority, not in the repository): on a password change it writes one change folder into the password
// agent's drop folder, named <usn>-<requestId>, as the agent (002) reads it:
//   .dat                        the object's GUID, protected with DPAPI (current user)
//   <agentId>, <agentId>.sig    one token per receiving agent: a PasswordToken sealed for that agent and
//                               signed by the password agent, its password sealed once more for the agent
//   .header.sig, .header        the PasswordHeader sealed for the server and signed by the password agent;
//                               the header is written last (by rename), so a folder is complete once it shows
// The token's HeaderHash is the SHA-256 of the header's JSON.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using WelbeRia.PowerSyncPro.Encryption;
using WelbeRia.PowerSyncPro.Serialization;

namespace PasswordFilter;

public static class ChangeFolderWriter
{
    /// <summary>Writes the change folder for <paramref name="header"/> and returns its path.</summary>
    public static string WriteChange(string dropFolder, PasswordHeader header, string password, Guid passwordAgentId,
        X509Certificate2 passwordAgentCertificate, X509Certificate2 serverCertificate, IReadOnlyDictionary<Guid, X509Certificate2> receivers)
    {
        var folder = Directory.CreateDirectory(Path.Combine(dropFolder, $"{header.Usn}-{header.RequestId}")).FullName;
        using var signingKey = passwordAgentCertificate.GetRSAPrivateKey()!;

        File.WriteAllBytes(Path.Combine(folder, ".dat"),
            ProtectedData.Protect(Encoding.UTF8.GetBytes(header.ObjectGuid), null, DataProtectionScope.CurrentUser));

        var headerJson = JsonSerializer.SerializeToUtf8Bytes(header, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);
        foreach (var (agentId, certificate) in receivers)
        {
            using var receiverKey = certificate.GetRSAPublicKey()!;
            var token = new PasswordToken
            {
                Sender = passwordAgentId.ToString(),
                Recipient = agentId.ToString(),
                Password = Convert.ToBase64String(EncryptionHelper.EncryptData(receiverKey, Encoding.UTF8.GetBytes(password))),
                PwdLastSet = header.PwdLastSet,
                UtcTime = header.UtcTime,
                HeaderHash = SHA256.HashData(headerJson)
            };
            var sealedToken = EncryptionHelper.EncryptAndSignData(receiverKey, signingKey,
                JsonSerializer.SerializeToUtf8Bytes(token, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions), out var tokenSignature);
            File.WriteAllBytes(Path.Combine(folder, agentId.ToString()), sealedToken);
            File.WriteAllBytes(Path.Combine(folder, agentId + ".sig"), tokenSignature);
        }

        using var serverKey = serverCertificate.GetRSAPublicKey()!;
        var sealedHeader = EncryptionHelper.EncryptAndSignData(serverKey, signingKey, headerJson, out var headerSignature);
        File.WriteAllBytes(Path.Combine(folder, ".header.sig"), headerSignature);
        File.WriteAllBytes(Path.Combine(folder, ".header.tmp"), sealedHeader);
        File.Move(Path.Combine(folder, ".header.tmp"), Path.Combine(folder, ".header"));
        return folder;
    }
}
