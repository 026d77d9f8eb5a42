using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Agents;

namespace Serialization;

/// <summary>
/// Watches the folder the domain controller's password filter writes its change folders into, from its
/// creation on: initial headers written while it watches go to <see cref="Queue"/>. On <see cref="Complete"/>
/// the header files that were there before go to the subscribers (their retry counts stand). The filter
/// writes the initial header last.
/// </summary>
internal class DropFolderQueue : IMessageQueue, IDisposable
{
    /// <summary>Agent setting naming the drop folder.</summary>
    public const string FolderSetting = "PasswordChangeFolder";

    private readonly ConcurrentQueue<string> _queue = new();
    private readonly List<Action<string>> _handlers = new();
    private readonly ILogger _logger;
    private FileSystemWatcher? _watcher;

    public DropFolderQueue(IAgentSettings settings, ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger("Password Change Folder");
        Folder = settings.GetValue(FolderSetting) as string
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WelbeRia", "Password Agent", "Changes");
        Watch();
    }

    public string Folder { get; }

    public IProducerConsumerCollection<string> Queue => _queue;

    public void Subscribe(Action<string> handler) => _handlers.Add(handler);

    public void Complete()
    {
        if (_watcher == null)
        {
            Watch();
        }

        foreach (var headerFile in Directory.EnumerateFiles(Folder, HeaderFileHelper.HeaderFilePattern, SearchOption.AllDirectories))
        {
            // initial headers written since the watch began are queued already
            if (_queue.Contains(headerFile))
            {
                continue;
            }

            foreach (var handler in _handlers)
            {
                handler(headerFile);
            }
        }
    }

    private void Watch()
    {
        Directory.CreateDirectory(Folder);
        _watcher = new FileSystemWatcher(Folder, HeaderFileHelper.HeaderFilePattern)
        {
            IncludeSubdirectories = true,
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
        };
        _watcher.Created += (_, e) => Enqueue(e.FullPath);
        _watcher.Renamed += (_, e) => Enqueue(e.FullPath);
        _watcher.Error += (_, e) => _logger.LogError(e.GetException(), "Watching {folder} failed", Folder);
        _watcher.EnableRaisingEvents = true;
        _logger.LogInformation("Watching {folder} for password changes", Folder);
    }

    public void Reset()
    {
        _watcher?.Dispose();
        _watcher = null;
    }

    public void Dispose() => Reset();

    private void Enqueue(string path)
    {
        // translated headers are written by the agent itself and sent at once
        if (HeaderFileHelper.IsInitialHeaderFile(path))
        {
            _queue.Enqueue(path);
        }
    }
}
