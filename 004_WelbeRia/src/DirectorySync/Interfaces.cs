using System;
using System.Collections.Concurrent;

#nullable disable

namespace DirectorySync;

#region Logging Interface

/// <summary>
/// Logging interface
/// </summary>
public interface ILogger2
{
    /// <summary>
    /// Log an error message with exception
    /// </summary>
    /// <param name="operatorName">Operator</param>
    /// <param name="message">Message</param>
    /// <param name="exception">Exception</param>
    void LogError(string operatorName, string message, Exception exception);
    /// <summary>
    /// Log an error message with custom message
    /// </summary>
    /// <param name="operatorName">Operator</param>
    /// <param name="message">Message</param>
    void LogError(string operatorName, string message);
    /// <summary>
    /// Log an informational message
    /// </summary>
    /// <param name="operatorName">Operator</param>
    /// <param name="message">Message</param>
    void LogInfo(string operatorName, string message);
    /// <summary>
    /// Log a debug message
    /// </summary>
    /// <param name="operatorName">Operator</param>
    /// <param name="message">Message</param>
    /// <param name="color">Color</param>
    void LogDebug(string operatorName, string message, string color);
    /// <summary>
    /// Log a warning message with exception
    /// </summary>
    /// <param name="operatorName">Operator</param>
    /// <param name="message">Message</param>
    /// <param name="exception">Exception</param>
    void LogWarning(string operatorName, string message, Exception exception);
}
#endregion Logging Interface

#region Worker Interface

/// <summary>
/// Interface to represent a simple worker
/// </summary>
public interface IRequestBase : IOperationBase
{
    /// <summary>
    /// Id
    /// </summary>
    ulong Id
    {
        get;
    }

    /// <summary>
    /// Correlation identifier set by the client
    /// </summary>
    string CorrelationId
    {
        get;
        set;
    }

    /// <summary>
    /// Callers can set IsCompleted, while IsSuccessful and IsRetryable are read-only through this
    /// interface, so only the implementation decides them.
    /// </summary>
    bool IsCompleted { get; set; }
    bool IsSuccessful
    {
        get;
    }
    bool IsRetryable
    {
        get;
    }

    void Validate();
    void Reset();
}
#endregion Worker Interface
#region Encryption Object

/// <summary>
/// Hash and salt are raw byte arrays with separate setters, so one can be replaced without the
/// other.
/// </summary>
public interface ICredentialHash
{
    byte[] PasswordHash
    {
        get; set;
    }

    byte[] PasswordSalt
    {
        get; set;
    }
}

#endregion Encryption Object

#region Worker Interfaces

/// <summary>
/// Interface to represent a simple worker
/// </summary>
public interface IDirectoryDataProvider : IRequestBase, IOperationBase
{
    void Refresh();

    /// <summary>
    /// ConcurrentQueue lets producer and consumer threads enqueue and dequeue without extra
    /// locking; treat Count only as a snapshot, since it can change at once.
    /// </summary>
    ConcurrentQueue<AttributeDefinition> AttributeData { get; }

    ConcurrentQueue<DirectoryContainer> AddressBookData { get; }

    /// <summary>
    /// Unlike the other queues this one has a setter; replacing it leaves anyone holding the
    /// earlier instance reading a queue no longer exposed here.
    /// </summary>
    ConcurrentQueue<DirectoryServerInfo> DirectoryInfoData { get; set; }

    public bool IsRunning { get; set; }
}

/// <summary>
/// Interface to represent a simple worker
/// </summary>
public interface IOfflineDomainJoinSource : IRequestBase, IOperationBase
{
    ConcurrentQueue<OfflineJoinResult> OfflineDomainJoinResults { get; }

    ConcurrentQueue<DomainJoinOptions> OfflineDomainJoinRequests { get; }

    void ProcessOfflineJoins();
}

/// <summary>
/// Interface to represent a simple worker
/// </summary>
public interface ISidHistorySyncSource : IRequestBase, IOperationBase
{
    /// <summary>
    /// Each source pairs a request queue with a result queue of a different element type.
    /// </summary>
    ConcurrentQueue<OperationErrorResult> SidHistorySyncResults { get; }

    ConcurrentQueue<AccountMapping> SidHistorySyncRequests { get; }
}

/// <summary>
/// Interface to represent a simple worker
/// </summary>
public interface IPasswordSyncSource : IRequestBase, IOperationBase
{
    ConcurrentQueue<StateResult> PasswordSyncResults { get; }

    ConcurrentQueue<ObjectMappingEntry> PasswordSyncRequests { get; }
}

/// <summary>
/// Interface to represent a simple worker
/// </summary>
public interface IContainerSource : IRequestBase, IOperationBase
{
    ConcurrentQueue<ContainerDetails> ContainersQueue { get; }
}

#endregion Worker Interfaces
