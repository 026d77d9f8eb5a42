/*
 * Carries a replacement certificate as raw bytes.
 */
namespace WelbeRia.PowerSyncPro.Agents;

public class UpdatedCertificatePayload
{
    public byte[] Certificate { get; set; }
}
