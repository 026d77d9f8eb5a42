/*
 * Contract for a deployment gate with lifecycle hooks, a signature check over raw bytes with
 * enforcement flags, and runbook approval.
 */
namespace Migration;

internal interface IDeployGate
{
    void Initialize(ILoggingContext logging);

    bool VerifySignature(bool enforce, bool allowUnsigned, string path, string thumbprint, string publisher, byte[] data, ILoggingContext logging);

    bool CanApprove(Runbook runbook, ILoggingContext logging);

    void Reset(ILoggingContext logging);
}
