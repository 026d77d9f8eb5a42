/*
 * Collects runbook progress updates in memory and appends each one to a pending-updates file so
 * they survive a restart, then sends them to the API in one deduplicated batch when checked. The
 * constructor reloads the file into the stack, Submit adds and persists, and CheckAsync drains,
 * sends, and either deletes the file or pushes the items back. A shared semaphore keeps a submit
 * from interleaving with a send.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Migration
{
    [HostedService]
    public class ProgressReporter : ISubmitter
    {
        private readonly ILogger _logger;
        private readonly IApiClient _apiClient;
        private readonly IFileStore _fileStore;
        /// <summary>
        /// A stack, so popping yields the newest update first, and deduplication therefore keeps
        /// the latest of identical updates.
        /// </summary>
        ConcurrentStack<ProgressUpdate> _progressUpdates = new();

        public ProgressReporter(ILoggerFactory loggerFactory, IApiClient apiClient, IFileStore fileStore)
        {
            _logger = loggerFactory.CreateLogger("Progress Reporter");
            _apiClient = apiClient;
            _fileStore = fileStore;
            ReadProgressUpdatesFromStorage();
        }

        /// <summary>
        /// Static, so the lock is shared by every instance of the reporter.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        private void ReadProgressUpdatesFromStorage()
        {
            // Any read or parse failure is swallowed, and the reporter starts with no pending
            // updates.
            try
            {
                if (_fileStore.DoesFileExist("PendingUpdates.json"))
                {
                    // Each stored entry ends with a comma, so wrapping the text in brackets and
                    // allowing trailing commas turns it into a JSON array; for example '{a},{b},'
                    // becomes '[{a},{b},]'.
                    var updates = JsonSerializer.Deserialize<List<ProgressUpdate>>($"[{_fileStore.ReadAllText("PendingUpdates.json")}]", new JsonSerializerOptions { PropertyNameCaseInsensitive = true, AllowTrailingCommas = true });
                    foreach (var update in updates ?? [])
                    {
                        _progressUpdates.Push(update);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Submit(Runbook runbook, OperationType? operationType, PhaseState state, string message = null)
        {
            _semaphoreSlim.Wait();
            try
            {
                var update = new ProgressUpdate();
                update.RunbookId = runbook.Id;
                update.LastError = message;
                update.LastUpdate = DateTimeOffset.Now;
                update.Phase = operationType;
                update.Status = state;
                _progressUpdates.Push(update);
                // While the application is stopping, the update is kept only in memory and is not
                // written to the file.
                if (!ApplicationLifecycle.IsStopping)
                {
                    var updateText = JsonSerializer.Serialize(update, JsonOptionsHolder.JsonOptions) + ",";
                    _fileStore.AppendTextToFile("PendingUpdates.json", updateText);
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async Task<bool> CheckAsync()
        {
            await _semaphoreSlim.WaitAsync();

            try
            {
                // Dequeue all items
                var items = DequeueAllItems();

                if (items.Count > 0)
                {
                    var batch = new ProgressUpdateBatch();
                    batch.RunbookStatusUpdates = items;
                    var result = await _apiClient.SendMessageNoResponseAsync("/UpdateRunbookProgress", batch);
                    // A successful send deletes the pending file; a failed one pushes the items
                    // back and keeps the file so they are retried.
                    if (result)
                    {
                        if (_fileStore.DoesFileExist("PendingUpdates.json"))
                        {
                            _fileStore.DeleteFile("PendingUpdates.json");
                        }
                    }
                    else
                    {
                        foreach (var update in items)
                        {
                            _progressUpdates.Push(update);
                        }

                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Could not send progress updates");

                return false;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        private List<ProgressUpdate> DequeueAllItems()
        {
            var result = new List<ProgressUpdate>();

            while (_progressUpdates.TryPop(out var item))
            {
                // Skip duplicates
                if (!result.Any(prev => prev.RunbookId == item.RunbookId && prev.Phase == item.Phase && prev.Status == item.Status && prev.LastError == item.LastError))
                {
                    result.Add(item);
                }
            }

            return result;
        }
    }
}
