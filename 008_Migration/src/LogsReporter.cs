/*
 * Holds log entries in a queue until a scheduled run posts them to "/LogEntries" as one batch.
 * While the migration is incomplete, each entry is also appended to a pending file. The
 * constructor reloads that file into the queue, so entries from an earlier process are sent later.
 * SetPayload and RunJobAsync share a static semaphore, so an append never interleaves with a send.
 * A failed send puts the drained entries back on the queue, and a successful one deletes the file.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Migration;

[HostedService]
public class LogsReporter : IScheduledJob, ILogReporter
{
    private readonly Microsoft.Extensions.Logging.ILogger _logger;
    private readonly ApiClient _client;
    private readonly FileStore _fileStore;

    private ConcurrentQueue<LogEntry> _logQueue = [];

    public LogsReporter(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, ApiClient client, FileStore fileStore)
    {
        _logger = loggerFactory.CreateLogger("Logs Reporter");
        _client = client;
        _fileStore = fileStore;
        // Reloading here puts entries left by a previous process in the queue before the first
        // send.
        RetrieveUnsentLogs();
    }

    private static readonly SemaphoreSlim _semaphore = new(1, 1);
    /// <summary>
    /// This method will load in logs that failed to send the previous times we ran the <see cref="RunJobAsync"/> method.
    /// </summary>
    private void RetrieveUnsentLogs()
    {
        try
        {
            if (_fileStore.DoesFileExist("PendingLogs.json"))
            {
                // The file holds entries that each end with a comma, so wrapping it in brackets
                // forms an array. For example, {a},{b}, becomes [{a},{b},], and
                // AllowTrailingCommas accepts the final comma.
                var rawStagingFolderLogEntries = "[" + _fileStore.ReadAllText("PendingLogs.json") + "]";
                var options = new JsonSerializerOptions()
                {
                    PropertyNameCaseInsensitive = true,
                    AllowTrailingCommas = true
                };
                var unsentStagingFolderLogsList = JsonSerializer.Deserialize<List<LogEntry>>(rawStagingFolderLogEntries, options);
                foreach (var entry in unsentStagingFolderLogsList!)
                {
                    _logQueue.Enqueue(entry);
                }
            }
        }
        catch (Exception ex)
        {
            // A load failure becomes a queued warning. While the migration is incomplete, it is
            // also appended to the pending file.
            SetPayload(new LogEntry()
            {
                Message = $"Could not load unsent logs: {ex.Message}",
                Severity = RunbookLogSeverity.Warning,
                MessageDate = DateTimeOffset.Now,
            });
        }
    }

    /// <summary>
    /// This method will return the timestamp of the oldest log.
    /// </summary>
    /// <returns>Timestamp of the oldest log queued to be sent. If there's no logs, returns null.</returns>
    public DateTime? GetNextRun()
    {
        // TryPeek reads the head without removing it, so the result comes from the first-queued
        // entry rather than the smallest date; an empty queue gives null.
        if (_logQueue.TryPeek(out var record))
            return record.MessageDate.LocalDateTime;
        return null;
    }

    public void SetPayload(LogEntry entry)
    {
        _semaphore.Wait();
        try
        {
            _logQueue.Enqueue(entry);
            // After the migration is complete, entries live only in memory and are lost if the
            // process stops before a send.
            if (!ConfigFlags.IsMigrationComplete)
            {
                var rawLogEntry = JsonSerializer.Serialize(entry, JsonOptionsHolder.JsonOptions);
                // RetrieveUnsentLogs relies on this trailing comma to rebuild the array.
                var externalLogEntry = rawLogEntry + ',';
                _fileStore.AppendTextToFile("PendingLogs.json", externalLogEntry);
            }
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// This method sends the logs to the cloud asynchronously.
    /// </summary>
    /// <returns>true if the log are successfully sent, false if not.</returns>
    public async Task<bool> RunJobAsync()
    {
        await _semaphore.WaitAsync();
        try
        {
            var records = new List<LogEntry>();
            // Drains everything queued so far into a single batch.
            while (_logQueue.TryDequeue(out var data))
            {
                records.Add(data);
            }
            // An empty queue counts as success and sends no request.
            if (records.Count <= 0)
            {
                return true;
            }

            var request = new LogBatch()
            {
                LogEntries = records
            };

            var successfullySent = await _client.SendMessageNoResponseAsync("/LogEntries", request);
            if (successfullySent)
            {
                if (_fileStore.DoesFileExist("PendingLogs.json"))
                {
                    // The persisted copies were just sent, so the file is removed to avoid
                    // resending them.
                    _fileStore.DeleteFile("PendingLogs.json");
                }
            }
            else
            {
                // On failure the drained entries return to the queue for the next run, and the
                // file is kept.
                foreach (var record in records)
                {
                    _logQueue.Enqueue(record);
                }

                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not send logs");
            return false;
        }
        finally
        {
            // The discarded value is the count Release returns.
            _ = _semaphore.Release();
        }
    }

    /// <summary>
    /// Despite the name, the entry is stamped now with Warning severity, then queued and possibly
    /// persisted through SetPayload.
    /// </summary>
    public void LogError(string description)
    {
        var log = new LogEntry
        {
            Message = description,
            MessageDate = DateTimeOffset.Now,
            Severity = RunbookLogSeverity.Warning
        };

        SetPayload(log);
    }
}
