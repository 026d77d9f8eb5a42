// The .NET Core members the linked 004 files use that .NET Framework 4.8 lacks (user-session side only).
namespace System.Collections.Generic
{
    internal static class KeyValuePairDeconstruction
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }
}

namespace System.Security.Cryptography
{
    internal static class Sha256HashData
    {
        extension(SHA256)
        {
            public static byte[] HashData(byte[] data)
            {
                using var sha = SHA256.Create();
                return sha.ComputeHash(data);
            }
        }
    }
}

// ... and those FolderRedirector, AppXMigrator and NativeDevice use (the helper verbs).
namespace System
{
    internal static class Net48Runtime
    {
        extension(OperatingSystem)
        {
            public static bool IsWindows() => Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        extension(string text)
        {
            public string ReplaceLineEndings() => text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", Environment.NewLine);
        }

        extension<T>(Threading.Tasks.Task<T> task)
        {
            public Threading.Tasks.Task<T> WaitAsync(Threading.CancellationToken cancellationToken) => task.ContinueWith(t => t.GetAwaiter().GetResult(), cancellationToken);
        }

        extension<T>(Collections.Concurrent.ConcurrentBag<T> bag)
        {
            public void Clear()
            {
                while (bag.TryTake(out _)) { }
            }
        }
    }
}

namespace System.Threading.Tasks
{
    internal static class Net48Parallel
    {
        extension(Parallel)
        {
            public static Task ForEachAsync<T>(IEnumerable<T> source, Func<T, CancellationToken, ValueTask> body) =>
                Task.WhenAll(source.Select(item => Task.Run(() => body(item, CancellationToken.None).AsTask())));
        }
    }
}

namespace System.Security.Principal
{
    internal static class Net48Impersonation
    {
        extension(WindowsIdentity)
        {
            public static Task<T> RunImpersonatedAsync<T>(Microsoft.Win32.SafeHandles.SafeAccessTokenHandle token, Func<Task<T>> func) =>
                WindowsIdentity.RunImpersonated(token, func);
        }
    }
}

namespace System.IO
{
    internal class EnumerationOptions
    {
        public FileAttributes AttributesToSkip { get; set; }
        public bool IgnoreInaccessible { get; set; }
        public bool RecurseSubdirectories { get; set; }
    }

    internal static class Net48Directory
    {
        extension(Directory)
        {
            public static IEnumerable<string> EnumerateDirectories(string path, string pattern, EnumerationOptions options) =>
                Enumerate(path, pattern, options, true);

            public static IEnumerable<string> EnumerateFiles(string path, string pattern, EnumerationOptions options) =>
                Enumerate(path, pattern, options, false);
        }

        // Walks the tree itself, so that a folder it may not read, or one with a skipped attribute, is left out.
        private static IEnumerable<string> Enumerate(string path, string pattern, EnumerationOptions options, bool directories)
        {
            var pending = new Queue<string>([path]);
            while (pending.Count > 0)
            {
                var folder = pending.Dequeue();
                string[] found, children;
                try
                {
                    found = directories ? Directory.GetDirectories(folder, pattern) : Directory.GetFiles(folder, pattern);
                    children = options.RecurseSubdirectories ? Directory.GetDirectories(folder) : [];
                }
                catch (Exception) when (options.IgnoreInaccessible)
                {
                    continue;
                }

                foreach (var entry in found.Where(e => (File.GetAttributes(e) & options.AttributesToSkip) == 0))
                {
                    yield return entry;
                }

                foreach (var child in children.Where(c => (File.GetAttributes(c) & options.AttributesToSkip) == 0))
                {
                    pending.Enqueue(child);
                }
            }
        }
    }
}
