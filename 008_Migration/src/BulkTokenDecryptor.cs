using System.Security.Cryptography;
using WelbeRia.PowerSyncPro.Encryption.DPAPI;

namespace Migration;

/// <summary>
/// Opens the runbook's protected secrets (fallback account password, bulk enrollment token, remote
/// share password): DPAPI-NG on Windows (004), the machine's DPAPI elsewhere.
/// </summary>
public class BulkTokenDecryptor : IBulkTokenDecryptor
{
    public byte[] Unprotect(byte[] data) => OperatingSystem.IsWindows()
        ? new DpapiNGDataProtector().UnprotectSecret(data)
        : ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
}
