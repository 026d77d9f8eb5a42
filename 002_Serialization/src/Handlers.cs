using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace Serialization;

/// <summary>
/// Locates an entity by its identifier and name.
/// </summary>
internal interface IEntityLocator
{
    Lookups.LookupResult FindEntity(Guid id, string name);
}

/// <summary>
/// Validates and resolves entries.
/// </summary>
internal interface IEntryResolver
{
    bool IsValid2(string value, EntryContext context);

    PasswordSyncHandler2.PasswordRequestValidationResult Resolve(string value, EntryContext context);
}

/// <summary>
/// Sends a request together with its response.
/// </summary>
internal interface IAsyncSender
{
    Task SendAsync(RemotePasswordSyncService.RemotePasswordSyncServiceClient request, RemoteJobLoggingProcess.RemoteJobLoggingProcessClient response, CancellationToken cancellationToken);
}

/// <summary>
/// Handles a request.
/// </summary>
public interface IAsyncHandler
{
    Task HandleAsync(RemotePasswordSyncService.RemotePasswordSyncServiceClient request, CancellationToken cancellationToken);
}

/// <summary>
/// Handles a duplex stream of password requests and responses.
/// </summary>
public interface IDuplexStreamHandler
{
    void Close();

    Task StreamAsync(AsyncDuplexStreamingCall<PasswordSyncRequest, PasswordSyncControlMessage> call, RemoteJobLoggingProcess.RemoteJobLoggingProcessClient response, CancellationToken cancellationToken);
}
