/*
 * Keeps one TTransport per correlation id. Each transport is resolved from the service provider on
 * first use, stamped with its id and cached in a concurrent dictionary.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public class RemoteDataAccessor<TTransport>(IServiceProvider serviceCollection) : IRemoteDataAccessor<TTransport>, ISingleton where TTransport : IDataTransport
{
    private readonly ConcurrentDictionary<string, TTransport> _dataTransports = new();

    public TTransport GetTransfer(string correlationId)
    {
        if (string.IsNullOrEmpty(correlationId))
            throw new ArgumentNullException($"Null correlation id used to access. Transport. ");

        if (_dataTransports.TryGetValue(correlationId, out var transfer))
            return transfer;

        var newDataTransfer = serviceCollection.GetService<TTransport>();
        newDataTransfer.CorrelationId = correlationId;
        // If another thread stored the same id first, TryAdd fails and the recursive call returns
        // that stored transport, dropping the one resolved here.
        if (!_dataTransports.TryAdd(correlationId, newDataTransfer))
            return GetTransfer(correlationId);

        return newDataTransfer;
    }

    public void ClearQueues(string correlationId)
    {
        if (correlationId == null)
            return;
            
        // Removing the entry drops the cached transport, so the next GetTransfer for that id
        // resolves a new one.
        _dataTransports.TryRemove(correlationId, out _);
    }
}
