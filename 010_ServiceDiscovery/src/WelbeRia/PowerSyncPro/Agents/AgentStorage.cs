/*
 * Stores an agent's files under the common application data folder in WelbeRia\<agent type display
 * name>, resolving every name through GetFullPath. Write and append methods create that folder
 * first, while the read and exists methods assume it is there. WriteAllTextAndFlush and
 * AppendTextToFile share WriteAndFlush, which pushes text to disk under an exclusive lock.
 * ReadAllText retries on I/O errors. The other methods move and delete files, remove an empty
 * folder and add allow rules for a SID to a file's ACL.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace WelbeRia.PowerSyncPro.Agents;

public class AgentStorage: IAgentStorage
{
    const int BufferSize = 8192;
    public static readonly string MainPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WelbeRia");
    readonly IAgent agent;

    public AgentStorage(IAgent agent)
    {
        this.agent = agent;
    }
    public bool DoesFileExist(string name)
    {
        return File.Exists(Path.Combine(MainPath, agent.AgentType.GetDisplayName(), name));
    }

    public void WriteAllText(string name, string contents)
    {
        var path = GetFullPath(name);
        var folder = Path.GetDirectoryName(path);
        // Directory.CreateDirectory also builds missing parents, so a name such as "logs\\a.txt"
        // works on a fresh machine.
        if (! Directory.Exists(folder))
        {
            var directoryInfo = Directory.CreateDirectory(folder);
        }

        File.WriteAllText(path, contents);
    }

    public void WriteAllTextAndFlush(string name, string contents)
    {
        var path = GetFullPath(name);
        var folder = Path.GetDirectoryName(path);
        if (!Directory.Exists(folder))
        {
            var directoryInfo = Directory.CreateDirectory(folder);
        }

        // FileMode.Create truncates an existing file. FileShare.None makes other opens fail during
        // the write, and WriteThrough bypasses the OS write cache.
        using var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, FileOptions.WriteThrough);
        WriteAndFlush(contents, stream);
    }

    /// <summary>
    /// The writer is disposed before the flush because disposing it moves its buffered characters
    /// into the stream; leaveOpen keeps the stream open for that. Flush(true) then forces the data
    /// to the device. If the order were reversed, the flush would run before the text reached the
    /// stream. UTF8 writes a byte order mark only when the stream is at position 0.
    /// </summary>
    void WriteAndFlush(string contents, FileStream stream)
    {
        using (var streamWriter = new StreamWriter(stream, Encoding.UTF8, -1, leaveOpen: true))
        {
            streamWriter.Write(contents);
        }
        stream.Flush(flushToDisk: true);
    }

    /// <summary>
    /// Both names resolve under the agent folder. The target folder is not created, and with
    /// overwrite false an existing target throws.
    /// </summary>
    public void MoveFile(string sourcePath, string targetPath, bool overwrite)
    {
        string sourceFullPath = GetFullPath(sourcePath);
        string targetFullPath = GetFullPath(targetPath);
       
        File.Move(sourceFullPath, targetFullPath, overwrite);
    }

    public void WriteAllLines(string name, string[] contents)
    {
        var path = GetFullPath(name);
        var folder = Path.GetDirectoryName(path);
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        File.WriteAllLines(path, contents);
    }
    public void AppendAllLines(string name, string[] contents)
    {
        var path = GetFullPath(name);
        var folder = Path.GetDirectoryName(path);
        if (!Directory.Exists(folder))
        {
            var directoryInfo = Directory.CreateDirectory(folder);
        }
        File.AppendAllLines(path, contents);
    }

    public async Task WriteAllTextAsync(string name, string contents)
    {
        var path = GetFullPath(name);
        var folder = Path.GetDirectoryName(path);
        if (!Directory.Exists(folder))
        {
            var directoryInfo = Directory.CreateDirectory(folder);
        }
        await File.WriteAllTextAsync(path, contents);
    }


    public string ReadAllText(string name)
    {
        var path = Path.Combine(MainPath, agent.AgentType.GetDisplayName(), name);
        return ReadAllTextWithRetry(path, 2);
    }

    /// <summary>
    /// Retries only on IOException and only while the file exists. With the default of 2, a locked
    /// file gets up to three reads and two 5-second waits before the last error is rethrown. A
    /// missing file throws at once: FileNotFoundException is an IOException, but File.Exists is
    /// false.
    /// </summary>
    string ReadAllTextWithRetry(string path, int retryCounter = 2)
    {
        try
        {
            return File.ReadAllText(path);
        }
        catch (IOException)
        {
            if (retryCounter > 0)
            {
                if (File.Exists(path))
                {
                    Thread.Sleep(millisecondsTimeout: 5000);
                    return ReadAllTextWithRetry(path, retryCounter - 1);
                }
            }

            throw;
        }
    }

    public void WriteAllBytes(string name, byte[] contents)
    {
        var path = GetFullPath(name);
        var folder = Path.GetDirectoryName(path);
        if (!Directory.Exists(folder))
        {
            var directoryInfo = Directory.CreateDirectory(folder);
        }
        File.WriteAllBytes(path, contents);
    }


    public async Task WriteAllBytesAsync(string name, byte[] contents)
    {
        var path = GetFullPath(name);
        var folder = Path.GetDirectoryName(path);
        if (!Directory.Exists(folder))
        {
            var directoryInfo = Directory.CreateDirectory(folder);
        }

        await File.WriteAllBytesAsync(path, contents);
    }

    /// <summary>
    /// Path.Combine drops the earlier parts when name is rooted, so an absolute name is used as is.
    /// </summary>
    public string GetFullPath(string name)
    {
        return Path.Combine(MainPath, agent.AgentType.GetDisplayName(), name);
    }

    public void DeleteFile(string name)
    {
        try
        {
            File.Delete(GetFullPath(name));
        }
        catch (Exception)
        {
        }
    }
    public void AppendTextToFile(string name, string text)
    {
        var path = GetFullPath(name);
        var folder = Path.GetDirectoryName(path);
        if (!Directory.Exists(folder))
        {
            var directoryInfo = Directory.CreateDirectory(folder);
        }

        // FileMode.Append creates a missing file and writes at its end, so a byte order mark goes
        // only into a new or empty file.
        using var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.None, BufferSize, FileOptions.WriteThrough);
        WriteAndFlush(text, stream);
    }

    /// <summary>
    /// The argument is a file name, and its containing folder is what gets deleted.
    /// Directory.Delete without recursion throws on a non-empty folder, the catch hides that, and
    /// so only an empty folder is removed.
    /// </summary>
    public void DeleteContainingDirectory(string path)
    {
        var folder = Path.GetDirectoryName(GetFullPath(path));
        try
        {
            Directory.Delete(folder);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The caller owns the reader and must dispose it to release the file.
    /// </summary>
    public StreamReader GetReader(string path)
    {
        return new StreamReader(GetFullPath(path));
    }

    /// <summary>
    /// Skips a missing file. The rule is added to the existing ACL, so earlier entries stay. An
    /// invalid SID string throws from SecurityIdentifier.
    /// </summary>
    public void GiveReadAccessToFile(string path, string sid)
    {
        string filepath = GetFullPath(path);

        if (File.Exists(filepath))
        {
            FileInfo file = new FileInfo(filepath);
            FileSecurity tmp = file.GetAccessControl();
            tmp.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid), FileSystemRights.Read, AccessControlType.Allow));
            file.SetAccessControl(tmp);
        }
    }

    /// <summary>
    /// Read and Write are added as separate allow rules, and Delete only when allowDelete is set. A
    /// missing file is skipped.
    /// </summary>
    public void GiveWriteAccessToFile(string path, string sid, bool allowDelete = false)
    {
        string filepath = GetFullPath(path);

        if (File.Exists(filepath))
        {
            FileInfo file = new FileInfo(filepath);
            FileSecurity tmp = file.GetAccessControl();
            tmp.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid), FileSystemRights.Read, AccessControlType.Allow));
            tmp.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid), FileSystemRights.Write, AccessControlType.Allow));

            if (allowDelete)
            {
                tmp.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid), FileSystemRights.Delete, AccessControlType.Allow));
            }

            file.SetAccessControl(tmp);
        }
    }
}
