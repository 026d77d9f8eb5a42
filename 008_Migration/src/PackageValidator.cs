namespace Migration;

/// <summary>
/// Entra ID join with a provisioning package (JoinPackageInstaller): the readiness check prepares and
/// checks the package, the join installs it and removes it again.
/// </summary>
internal class PackageValidator(IAsyncProcessor packageProcessor) : IPackageValidator
{
    public Task<bool> ValidatePackagePolicyAsync(Runbook runbook, DomainJoinRunbook2 phase, string tenantId, string targetDomain, bool enrollInIntune, ILoggingContext logger)
        => packageProcessor.TryProcessAsync(runbook, phase, false, logger);

    public Task<bool> ValidatePackageAsync(Runbook runbook, DomainJoinRunbook2 phase, string tenantId, string targetDomain, ILoggingContext logger)
        => packageProcessor.TryHandleAsync(runbook, phase, logger);
}
