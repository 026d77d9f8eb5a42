/*
 * Declares contracts for the migration agent: lifecycle control, runbook record writing, file
 * transfer, package signing, polling, start/stop and job events, retries, progress and elapsed
 * timing, plus settings. Static holder classes keep process-wide values: invoke options for
 * System.Management calls, a key byte array and an RSACng instance.
 */
namespace Migration
{
    public interface IAgentLifecycle
    {
        bool IsShuttingDown { get; }

        System.Threading.Tasks.Task StopAsync();

        void Terminate();
    }
    public interface IRecordWriter
    {
        void WriteRecord(Runbook runbook, ILoggingContext context);

        void WriteRecordBatch(Runbook runbook, MigrationMode mode, ILoggingContext context);
    }
    internal interface IFileTransfer2
    {
        /// <summary>
        /// The mode and repository come with each call rather than being held by the implementer.
        /// </summary>
        void TransferFile(MigrationMode mode, IDocumentRepository repository, Runbook runbook, ILoggingContext context);

        void Finish(Runbook runbook, ILoggingContext context);
    }
    public interface IPackageSigner
    {
        void SignPackage(bool force, MigrationMode mode, string name, byte[] content, string path, ILoggingContext context, IDocumentRepository repository, IRunbookStore runbookStore);
    }
    internal interface IPollHandler
    {
        void Poll(MigrationMode mode, IDocumentRepository repository, ILoggingContext context);
    }
    public interface IEventSink3
    {
        void OnStarted(Runbook runbook, ILoggingContext context);

        void OnStopped(Runbook runbook, ILoggingContext context);
    }
    public interface IJobObserver
    {
        void OnJobQueued(Runbook runbook, ILoggingContext context);

        void OnJobCompleted(Runbook runbook, ILoggingContext context);

        void OnJobFailed(Runbook runbook, ILoggingContext context);
    }
    internal interface IRetryPolicy
    {
        void Retry(Runbook runbook, ILoggingContext context);
    }
    public interface IProgressSink
    {
        /// <summary>
        /// None of these methods takes a count or total, so any measure of progress is kept by the
        /// implementer.
        /// </summary>
        void Begin(ILoggingContext context);

        void Advance(ILoggingContext context);

        void Complete(ILoggingContext context);
    }
    public interface IElapsedClock
    {
        System.TimeSpan GetElapsed();

        void Reset();
    }
    internal sealed class InvokeOptionsHolder
    {
        /// <summary>
        /// InvokeMethodOptions is a class, so this default is null until assigned.
        /// </summary>
        internal static System.Management.InvokeMethodOptions Options = default;
    }
    public interface IMigrationSettings
    {
        bool ForceMigration { get; set; }

        bool ForceRunbook { get; set; }

        void AutoSignup(bool migrateNow);
    }
    internal sealed class KeyMaterial
    {
        /// <summary>
        /// Static and unassigned here, so one null reference is shared across the process until
        /// set.
        /// </summary>
        internal static byte[] Key;
    }
    internal sealed class RsaHolder2
    {
        /// <summary>
        /// Also static and null until set; every user shares the same instance.
        /// </summary>
        internal static System.Security.Cryptography.RSACng Rsa;
    }
}
