/*
 * Holds two thread-safe queues, one of AccountMapping entries and one of OperationErrorResult
 * entries, both created empty at construction, and passes the import options to the base class.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Options;

namespace DirectorySync;

public class SidHistorySyncService : RemoteAgentBase, ISidHistorySyncSource, IRequestBase, IOperationBase
{
	public ConcurrentQueue<OperationErrorResult> SidHistorySyncResults { get; }
	public ConcurrentQueue<AccountMapping> SidHistorySyncRequests { get; }

	public SidHistorySyncService(IOptions<RemoteImportOptions> powerSyncSettings) : base(powerSyncSettings)
	{
		SidHistorySyncResults = new ConcurrentQueue<OperationErrorResult>();
		SidHistorySyncRequests = new ConcurrentQueue<AccountMapping>();
	}
}
