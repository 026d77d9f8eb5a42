/*
 * Result of building an offline domain join package: a success flag, package bytes, an error
 * message, and whether the account already existed.
 */
namespace WelbeRia.PowerSyncPro.Driver;

public class OfflineDomainJoinPackageResult
{
    public Boolean WasSuccessful { get; set; }

    public byte[] OfflineDomainJoinPackage { get; set; }

    public string ErrorMessage { get; set; }

    public bool DoesAccountAlreadyExist { get; set; }
}
