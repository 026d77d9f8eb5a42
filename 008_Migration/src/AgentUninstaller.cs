/*
 * Uninstalls the agent as the runbook's last step. It reports the phase and the runbook as
 * complete, then waits until the submitter's check returns true and the scheduled job runs
 * successfully. Next it flags the application as stopping and blocks until the execution gate
 * reports retryable. Only then does it clear sync persistence, remove the agent's folder and start
 * a detached command that uninstalls the installed product.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Migration;

internal class AgentUninstaller : IPhaseExecutor
{
    private readonly IFileStore _fileStore;
    private readonly AgentOptions _agentOptions;
    private readonly IRetryableOperation _executionGate;
    private readonly IPackageService _packageService;
    private readonly ISubmitter _submitter;
    private readonly IScheduledJob _scheduledJob;
    
    public AgentUninstaller(IFileStore fileStore, ISubmitter submitter, IScheduledJob scheduledJob, AgentOptions tenantContext, IRetryableOperation executionGate, IPackageService packageService)
    {
        _fileStore = fileStore;
        _agentOptions = tenantContext;
        _executionGate = executionGate;
        _packageService = packageService;
        _submitter = submitter;
        _scheduledJob = scheduledJob;
    }


    public async Task StartPhaseAsync(Runbook runbook, OperationType phase, ILoggingContext logger, CancellationToken stoppingToken)
    {
        logger = logger.WithName("Uninstall Agent");
        
        // A single Random serves every wait below, so each retry sleeps a fresh 10 to 299 seconds,
        // because the upper bound of Next is exclusive.
        var random = new Random();
        
        _packageService.ReportProgress(null);
        logger.ReportInfo("The agent is being uninstalled");
        
        // First the current phase is marked complete, then a null phase marks the runbook itself
        // complete.
        _submitter.Submit(runbook, phase, PhaseState.Complete, null);
        _submitter.Submit(runbook, null, PhaseState.Complete, null);
        
        // Cancelling stoppingToken makes the delay throw, which ends the uninstall before anything
        // is removed.
        while (!await _submitter.CheckAsync())
        {
            await Task.Delay(TimeSpan.FromSeconds(random.Next(10, 300)), stoppingToken);
        }
        while (!await _scheduledJob.RunJobAsync())
        {
            await Task.Delay(TimeSpan.FromSeconds(random.Next(10, 300)), stoppingToken);
        }
        
        
        // The stopping flag is set before blocking on the gate, so persistence and files are
        // touched only afterwards.
        ApplicationLifecycle.IsStopping = true;
        
        WaitForShutdown(random);
        
        _agentOptions.RemoveAllSyncPersistence();
        
        // An empty relative path gives the agent's root path, and its parent is the folder that
        // holds the executable.
        var agentPath = _fileStore.GetFullPath(string.Empty);
        var folderPath = Path.GetDirectoryName(agentPath); // Folder of the Executable

        // If the agent directory can't be deleted, the parent folder is recreated with execute
        // permission. If it was deleted, the parent is removed only when it is now empty.
        if (!FileSystemHelpers.TryDeleteDirectory(agentPath))
        {
            LsaNative.CreateRelevantDirectories(folderPath, null, Permissions.Execute);
        }
        else
        {
            try
            {
                if (Directory.GetFileSystemEntries(folderPath).Length == 0)
                    Directory.Delete(folderPath);
            }
            catch (Exception)
            {
                // Dont crash out the agent if the folder cannot be deleted
            }
        }

        // This is fire-and-forget: cmd waits five seconds, then asks WMI to uninstall the product
        // with this display name, and the method returns without waiting.
        System.Diagnostics.Process.Start("cmd", "/C Timeout 5 & wmic product where name=\"PowerSyncPro Migration Agent\" call uninstall");

    }
    
    /// <summary>
    /// Blocks the calling thread and ignores cancellation until the gate reports retryable,
    /// sleeping a random 10 to 299 seconds between checks.
    /// </summary>
    private void WaitForShutdown(Random random)
    {
        while (!_executionGate.IsRetryable)
        {
            Thread.Sleep(TimeSpan.FromSeconds(random.Next(10, 300)));
        }
    }

}
