/*
 * Declares the shared contracts, Windows interop signatures and enums used across the directory
 * sync code. Change trackers and log sinks hand objects and log entries through concurrent queues.
 * The export host pairs an outgoing command queue with an incoming failure-report queue. Several
 * enums carry display text through FieldNameAttribute. Repositories expose items by string key.
 */
namespace DirectorySync
{
    /// <summary>
    /// The three queues sort objects by what happened to them. CreateChangeRequest produces a
    /// RootDseInfo, and ApplyChange accepts one. The interface sets no order in which the two must
    /// be called.
    /// </summary>
    public interface IChangeTracker : IRequestBase, IOperationBase
    {
        /// <summary>
        /// Gets the queue of all objects of the export data that has been deleted during this job/session.
        /// </summary>
        /// <value>The deleted objects queue.</value>
        System.Collections.Concurrent.ConcurrentQueue<SyncObject> DeletedObjectsQueue { get; }
        /// <summary>
        /// Gets the queue of all objects of the export data that has been created during this job/session.
        /// </summary>
        /// <value>The new objects queue.</value>
        System.Collections.Concurrent.ConcurrentQueue<SyncObject> NewObjectsQueue { get; }
        /// <summary>
        /// Gets the queue of all objects of the export data that has been updated during this job/session.
        /// </summary>
        /// <value>The updated objects queue.</value>
        System.Collections.Concurrent.ConcurrentQueue<SyncObject> UpdatedObjectsQueue { get; }
        RootDseInfo CreateChangeRequest();
        void ApplyChange(RootDseInfo change);
    }
    /// <summary>
    /// Two queues flow in opposite directions: ExportObjectCommand items go out through
    /// ExportObjectCreateSend, and ObjectFailureReport items come back through
    /// ExportObjectCreatedReceived. IsEnabled and IsRunning are both settable, so anyone holding
    /// the interface can flip them.
    /// </summary>
    public interface IExportQueueHost : IRequestBase, IOperationBase
    {
        System.Collections.Concurrent.ConcurrentQueue<ExportObjectCommand> ExportObjectCreateSend { get; }
        bool IsEnabled { get; set; }
        System.Collections.Concurrent.ConcurrentQueue<ObjectFailureReport> ExportObjectCreatedReceived { get; }
        void ProcessExports();
        bool IsRunning { get; set; }
    }
    /// <summary>
    /// Because the values are explicit, casting the int 4 gives UpdateFromRecycleBin. An integer
    /// outside 0–4 still casts without error but matches no named member.
    /// </summary>
    public enum ExportActionKind : int
    {
        [FieldNameAttribute("None")]
        None = 0,
        [FieldNameAttribute("Create")]
        Create = 1,
        [FieldNameAttribute("Update")]
        Update = 2,
        [FieldNameAttribute("Delete")]
        Delete = 3,
        [FieldNameAttribute("Update from Recycle Bin")]
        UpdateFromRecycleBin = 4,
    }
    /// <summary>
    /// The result is a single bool computed from the request and the encrypted message together.
    /// The logger is passed in on each call rather than held by the checker.
    /// </summary>
    public interface IAccessChecker
    {
        bool Evaluate(PasswordHashSyncRequest request, EncryptedPasswordMessage message, ILogger2 logger);
    }
    /// <summary>
    /// Declares the native signatures for the Windows DPAPI-NG protection-descriptor calls plus
    /// LocalFree. Each ncrypt call returns an int status code in which 0 means success. Callers
    /// must check it, because these declarations throw nothing.
    /// </summary>
    internal static class NativeCrypto
    {
        /// <summary>
        /// LocalFree returns zero on success and the same handle on failure. SetLastError is true,
        /// so Marshal.GetLastWin32Error can read the cause after a failed call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        internal static extern nint LocalFree([System.Runtime.InteropServices.In] nint memory);
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptCloseProtectionDescriptor")]
        internal static extern int NCryptCloseProtectionDescriptor([System.Runtime.InteropServices.In] nint descriptorHandle);
        /// <summary>
        /// CharSet.Unicode marshals the descriptor rule string as UTF-16, matching the
        /// wide-character native API. The created descriptor comes back wrapped in a
        /// SafeCryptoHandle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptCreateProtectionDescriptor", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int NCryptCreateProtectionDescriptor([System.Runtime.InteropServices.In] string descriptorString, [System.Runtime.InteropServices.In] uint flags, out SafeCryptoHandle descriptor);
        /// <summary>
        /// The caller passes the plaintext array together with its length. memoryParameters and
        /// window are raw pointers, so zero can be passed for both. The protected output comes back
        /// as a SafeNativeHandle plus its byte length.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptProtectSecret")]
        internal static extern int NCryptProtectSecret([System.Runtime.InteropServices.In] SafeCryptoHandle descriptorHandle, [System.Runtime.InteropServices.In] uint flags, [System.Runtime.InteropServices.In] byte[] data, [System.Runtime.InteropServices.In] uint dataLength, [System.Runtime.InteropServices.In] nint memoryParameters, [System.Runtime.InteropServices.In] nint window, out SafeNativeHandle protectedBlob, out uint protectedBlobLength);
        /// <summary>
        /// The protected blob goes in as a managed array with an explicit length. The decrypted
        /// bytes come back through a SafeNativeHandle and the length in dataLength.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptUnprotectSecret")]
        internal static extern int NCryptUnprotectSecret([System.Runtime.InteropServices.In] nint descriptor, [System.Runtime.InteropServices.In] uint flags, [System.Runtime.InteropServices.In] byte[] protectedBlob, [System.Runtime.InteropServices.In] uint protectedBlobLength, [System.Runtime.InteropServices.In] nint memoryParameters, [System.Runtime.InteropServices.In] nint window, out SafeNativeHandle data, out uint dataLength);
    }
    /// <summary>
    /// NotSet is -1, so default(TriState) and an unassigned field both read as False, not NotSet.
    /// </summary>
    public enum TriState : int
    {
        /// <summary>
        /// Not Set
        /// </summary>
        [FieldNameAttribute("Not set")]
        NotSet = -1,
        /// <summary>
        /// False
        /// </summary>
        [FieldNameAttribute("False")]
        False = 0,
        /// <summary>
        /// True
        /// </summary>
        [FieldNameAttribute("True")]
        True = 1,
    }
    /// <summary>
    /// None is 0, so an unassigned ProcessingMode is None.
    /// </summary>
    public enum ProcessingMode : int
    {
        None = 0,
        Primary = 1,
        Secondary = 2,
    }
    /// <summary>
    /// The levels rise from None at 0 to Maximum at 4, so comparing them as integers ranks them by
    /// strength.
    /// </summary>
    public enum SecurityLevel : int
    {
        None = 0,
        Minimal = 1,
        Moderate = 2,
        Elevated = 3,
        Maximum = 4,
    }
    /// <summary>
    /// The sink exposes only its queue of ActivityLogEntry items.
    /// </summary>
    public interface ILogSink : IRequestBase, IOperationBase
    {
        /// <summary>
        /// Gets the logging queue.
        /// </summary>
        /// <value>The logging queue.</value>
        System.Collections.Concurrent.ConcurrentQueue<ActivityLogEntry> LoggingQueue { get; }
    }
    /// <summary>
    /// Every overload takes taskId first. The rest choose between an ExportObjectCommand, an error
    /// code, or free-form detail strings, each with or without an exception.
    /// </summary>
    public interface ILogger3
    {
        void LogDebug(string taskId, ExportObjectCommand exportObject);
        void LogError(string taskId, string errorCode, string message, System.Exception exception);
        void LogError(string taskId, ExportObjectCommand exportObject, string message, System.Exception exception);
        void LogError(string taskId, ExportObjectCommand exportObject);
        void LogException(string taskId, System.Exception exception);
        void LogWarning(string taskId, ExportObjectCommand exportObject, string message, System.Exception exception);
        void LogWarning(string taskId, string message);
        void LogInfo(string taskId, ExportObjectCommand exportObject, string message);
        void LogWarning(string taskId, ExportObjectCommand exportObject);
        void LogInfo(string taskId, ExportObjectCommand exportObject);
        void LogError(string taskId, ExportObjectCommand exportObject, string message);
        void LogWarning(string taskId, ExportObjectCommand exportObject, string message);
        void LogInfo(string taskId, string objectType, string message);
        void LogDebug(string taskId, string category, string detail1, string detail2, string detail3);
        void LogInfo(string taskId, string category, string detail1, string detail2, string detail3);
        void LogWarning(string taskId, string objectType, string detail1, string detail2, string detail3, string message, System.Exception exception);
        void LogWarning(string taskId, string objectType, string message, System.Exception exception);
        void LogFatal(string taskId, System.Exception exception);
    }
    /// <summary>
    /// Default is 0 and None is 1, so default(Scope) is Default, not None.
    /// </summary>
    public enum Scope : int
    {
        [FieldNameAttribute("Default")]
        Default = 0,
        /// <summary>
        /// The none
        /// </summary>
        [FieldNameAttribute("None")]
        None = 1,
        /// <summary>
        /// The custom
        /// </summary>
        [FieldNameAttribute("Custom")]
        Custom = 2,
    }
    public enum Priority : int
    {
        Low = 0,
        Normal = 1,
        High = 2,
    }
    /// <summary>
    /// The values are sparse. Sorted as integers they run Lowest, Lower, Unspecified, None, Small,
    /// Normal, Elevated, Highest. Unspecified at -1 stays distinct from None at 0.
    /// </summary>
    public enum Rank : int
    {
        Lowest = -1200,
        Lower = -1100,
        Unspecified = -1,
        None = 0,
        Small = 50,
        Normal = 1000,
        Elevated = 1050,
        Highest = 1300,
    }
    /// <summary>
    /// Initial is 0, so a new Stage starts there. The members rise in lifecycle order up to Stopped
    /// at 4.
    /// </summary>
    public enum Stage : int
    {
        Initial = 0,
        Starting = 1,
        Running = 2,
        Stopping = 3,
        Stopped = 4,
    }
    /// <summary>
    /// The out modifier makes the interface covariant. An IRepository of a derived request type can
    /// be used as an IRepository of IRequestBase, which is allowed because T only appears as the
    /// return of Get.
    /// </summary>
    public interface IRepository<out T> where T : IRequestBase
    {
        T Get(string key);
        void Remove(string key);
    }
}
