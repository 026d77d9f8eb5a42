/*
 * Declares file operations addressed by name or path: existence checks, reads, synchronous and
 * asynchronous writes, appends, moves, deletes, and granting read or write access to a SID.
 */
using System.IO;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro.Agents;

public interface IAgentStorage
{
    bool DoesFileExist(string name);
    string GetFullPath(string name);
    string ReadAllText(string name);
    void WriteAllBytes(string name, byte[] contents);
    Task WriteAllBytesAsync(string name, byte[] contents);
    void WriteAllText(string name, string contents);
    void DeleteFile(string name);
    void AppendTextToFile(string name, string text);
    void DeleteContainingDirectory(string path);
    StreamReader GetReader(string path);
    Task WriteAllTextAsync(string name, string contents);
    void WriteAllLines(string name, string[] contents);
    void GiveReadAccessToFile(string path, string sid);
    void AppendAllLines(string name, string[] contents);
    /// <summary>
    /// allowDelete defaults to false when callers omit it.
    /// </summary>
    void GiveWriteAccessToFile(string path, string sid, bool allowDelete = false);
    void WriteAllTextAndFlush(string name, string contents);
    /// <summary>
    /// overwrite has no default, so each caller decides what happens when the target already
    /// exists.
    /// </summary>
    void MoveFile(string sourcePath, string targetPath, bool overwrite);
}
