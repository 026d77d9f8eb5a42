/*
 * Carries a certificate as a raw byte array.
 */
namespace DirectorySync;

public class CertificateInfo
{
    public byte [] Certificate { get; set; }
}
