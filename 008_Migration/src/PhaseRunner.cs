/*
 * Runs one runbook phase of type T and turns any failure into a failed runbook status plus
 * progress reports. ValidateAccessAsync creates the phase's Logger and then calls the subclass's
 * RunPhaseAsync. The ExecuteIf helpers let subclasses run optional steps once each, recording
 * completion on a DeferredValue and saving the runbook. The helpers log through Logger, which is
 * only assigned inside ValidateAccessAsync, so they depend on that call having happened first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Migration;

public abstract class PhaseRunner<T>(
    IValueConverter microsoftManagementService,
    ISubmitter progressReporter)
    : IAccessValidator, IRequestHandler<T>
    where T : class, IRunbookPhase
{
    private readonly IValueConverter _microsoftManagementService = microsoftManagementService;
    /// <summary>
    /// Left as default! until ValidateAccessAsync assigns it for each run.
    /// </summary>
    protected ILoggingContext Logger { get; private set; } = default!;
    protected ISubmitter ProgressReporter { get; private set; } = progressReporter;

    public async Task<bool> ValidateAccessAsync(Runbook runbook, IRunbookPhase runbookPhase, CancellationToken stoppingToken)
    {
        // Casts the phase to T and forwards to the typed overload.
        return await ValidateAccessAsync(runbook, runbookPhase as T, stoppingToken);
    }

    public async Task<bool> ValidateAccessAsync(Runbook runbook, T runbookPhase, CancellationToken stoppingToken)
    {
        // A phase whose IsComplete is false returns true at once, without creating a logger or
        // running anything.
        if (!runbookPhase.IsComplete)
        {
            return true;
        }

        Logger = _microsoftManagementService.CreateAgent(runbook, runbookPhase.PhaseType, LabelText.Label);

        try
        {
            Logger.ReportInfo("Running phase {0}", EnumDisplay.ToDisplayName(runbookPhase.PhaseType));
            return await RunPhaseAsync(runbook, runbookPhase, stoppingToken);
        }
        catch (Exception ex)
        {
            // When cancellation is requested and the runbook is already Failed, this returns false
            // without reporting again, so a cancelled run does not repeat the failure reports.
            if (stoppingToken.IsCancellationRequested && runbook.Status == RunbookStatus.Failed)
            {
                return false;
            }

            runbook.Status = RunbookStatus.Failed;
            runbook.NotifySaved();
            Logger.ReportError(ex, "Error running phase {0}", EnumDisplay.ToDisplayName(runbookPhase.PhaseType));
            // The failure is submitted twice: once for this phase and once with a null phase for
            // the runbook as a whole.
            ProgressReporter.Submit(runbook, runbookPhase.PhaseType, RunbookStatus.Failed, ex.Message);
            ProgressReporter.Submit(runbook, null, RunbookStatus.Failed, ex.Message);
            // Both of these calls are awaited before false is returned.
            await ProgressReporter.CheckAsync();
            await Logger.Session.RunJobAsync();
            return false;
        }
    }

    protected abstract Task<bool> RunPhaseAsync(Runbook runbook, T runbookPhase,
        CancellationToken stoppingToken);

    /// <summary>
    /// Runs action only while option is not yet completed and its value is true, and on success
    /// marks it completed and saves the runbook. Exceptions are logged and swallowed, which leaves
    /// the option uncompleted so a later run retries it.
    /// </summary>
    protected async Task ExecuteIfEnabledAsync(Runbook runbook, DeferredValue<bool> option, Func<Task> action)
    {
        try
        {
            if (option.IsCompleted || !option.Value)
            {
                return;
            }

            await action();
            option.MarkCompleted();
            runbook.NotifySaved();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, @"Unexpected error");
        }
    }

    protected void ExecuteIf(Runbook runbook, DeferredValue<bool> option, Action action)
    {
        try
        {
            if (option.IsCompleted || !option.Value)
            {
                return;
            }

            action();
            option.MarkCompleted();
            runbook.NotifySaved();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, @"Unexpected error");
        }
    }

    /// <summary>
    /// Follows the same pattern, except that a null value means the step is skipped.
    /// </summary>
    protected void ExecuteIf<TType>(Runbook runbook, DeferredValue<TType> option, Action action) where TType : class
    {
        try
        {
            if (option.IsCompleted || option.Value == null)
            {
                return;
            }

            action();
            option.MarkCompleted();
            runbook.NotifySaved();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, @"Unexpected error");
        }
    }

    protected void ExecuteIf<TType>(Runbook runbook, DeferredValue<TType> option, Func<bool> action)
        where TType : class
    {
        try
        {
            if (option.IsCompleted || option.Value == null)
            {
                return;
            }

            // Marks the option completed only when action returns true, so false leaves it open
            // for another run.
            if (action())
            {
                option.MarkCompleted();
                runbook.NotifySaved();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, @"Unexpected error");
        }
    }

    protected void ExecuteIf(Runbook runbook, DeferredValue<ProxyAutoDetectMode> option, Action action)
    {
        try
        {
            // The enum's default value counts as disabled.
            if (option.IsCompleted || option.Value == default)
            {
                return;
            }

            action();
            option.MarkCompleted();
            runbook.NotifySaved();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, @"Unexpected error");
        }
    }
}
