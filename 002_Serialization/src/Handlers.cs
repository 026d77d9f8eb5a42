using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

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
    Task SendAsync(Requests.RequestMessage request, Responses.ResponseMessage response, CancellationToken cancellationToken);
}

/// <summary>
/// Handles a request.
/// </summary>
public interface IAsyncHandler
{
    Task HandleAsync(Requests.RequestMessage request, CancellationToken cancellationToken);
}

/// <summary>
/// Handles a duplex stream of password requests and responses.
/// </summary>
public interface IDuplexStreamHandler
{
    void Close();

    Task StreamAsync(AsyncDuplexStreamingCall<PasswordRequest, PasswordResponse> call, Responses.ResponseMessage response, CancellationToken cancellationToken);
}
