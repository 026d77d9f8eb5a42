/*
 * Serves schema-refresh data that a remote agent has already pushed into a transport, instead of
 * querying the directory. AllocateToCommand must run first to bind the transport for a command's
 * correlation id. Each getter then checks that the transport's write is complete and hands back
 * queued data, ignoring its directory arguments. Dispose clears the accessor's queues for that
 * correlation id.
 */
using System;
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.ProxyAgent;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.RefreshSchema;

public class ActiveDirectoryRefreshSchemaDriverRemote : IActiveDirectoryRefreshSchemaDriverRemote
{
    private readonly IRemoteDataAccessor<IRefreshSchemaDataTransport> _remoteDataAccessor;

    private IRefreshSchemaDataTransport _transport;

    public ActiveDirectoryRefreshSchemaDriverRemote(IRemoteDataAccessor<IRefreshSchemaDataTransport> remoteDataAccessor)
    {
        _remoteDataAccessor = remoteDataAccessor;
    }

    public void Dispose()
    {
        // Passes null when no transport was ever allocated.
        _remoteDataAccessor.ClearQueues(_transport?.CorrelationId);

    }

    /// <summary>
    /// Keeps the transport for the later getters; calling a getter before this leaves _transport
    /// null, so the readiness check fails.
    /// </summary>
    public IDataTransport AllocateToCommand(string commandCorrelationId)
    {
        _transport = _remoteDataAccessor.GetTransfer(commandCorrelationId);

        return _transport;
    }

    public DirectoryInfo GetDirectoryInfo(DirectoryConnectionData directoryConnection)
    {
        CheckDataIsReady();

        // Takes a single item from the queue, so a second call after only one item was pushed
        // throws.
        if (_transport.DirectoryInfoData.TryDequeue(out var directoryInfo))
            return directoryInfo;

        throw new NullReferenceException("No directory info data was fetched.");
    }

    public IEnumerable<AddressBook> GetAddressBooks(DirectoryConnectionData directory, DirectoryInfo latestDirectoryInfo)
    {
        CheckDataIsReady();

        return _transport.AddressBookData.DequeueAsEnumerable();
    }

    public IEnumerable<DirectoryAttributeDetail> GetAttributes(DirectoryConnectionData directory, DirectoryInfo latestDirectoryInfo)
    {
        CheckDataIsReady();

        return _transport.AttributeData.DequeueAsEnumerable();
    }

    public void SetUpStatusLogging(IDriverStatusLog localStatusLog)
    {
        // We don't support report issues for remote task.
    }

    private void CheckDataIsReady()
    {
        if (!_transport.DataWriteComplete)
            throw new InvalidOperationException("Data has not yet been transferred to the service. Cannot proceed.");
    }
}
