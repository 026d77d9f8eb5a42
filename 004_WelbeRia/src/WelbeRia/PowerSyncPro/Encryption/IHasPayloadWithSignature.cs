/*
 * Contract for objects that expose payload bytes and signature bytes as two separate, settable
 * arrays.
 */
namespace WelbeRia.PowerSyncPro.Encryption;

public interface IHasPayloadWithSignature
{
    byte[] PayloadBytes { get; set; }
    byte[] SignatureBytes { get; set; }
}
