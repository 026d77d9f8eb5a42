/*
 * Puts file system work behind an interface: existence checks, reading, writing, appending,
 * copying, moving, deleting, creating directories and granting access. Some of the writes also
 * come in Task form.
 */
namespace ServiceDiscovery
{
    using System.Threading.Tasks;
    using System.Diagnostics.CodeAnalysis;
    using IO = System.IO;

    public interface IFileStore
    {

        bool FileExists(string path);
        string ReadText(string path);

        [ExcludeFromCodeCoverage]
        string ReadAllText(string path);
        void WriteBytes(string path, byte[] contents);

        [ExcludeFromCodeCoverage]
        Task WriteBytesAsync(string path, byte[] contents);
        void WriteText(string path, string contents);
        void DeleteFile(string path);
        void MoveFile(string path, string destinationPath);
        void CreateDirectory(string path);
        /// <summary>
        /// StreamReader is disposable, so the caller should dispose the returned reader.
        /// </summary>
        IO.StreamReader OpenRead(string path);

        [ExcludeFromCodeCoverage]
        Task WriteTextAsync(string path, string contents);

        [ExcludeFromCodeCoverage]
        void WriteLines(string path, string[] contents);
        void CopyFile(string sourcePath, string destinationPath);

        [ExcludeFromCodeCoverage]
        void AppendLines(string path, string[] contents);
        /// <summary>
        /// Leaving out overwrite passes false.
        /// </summary>
        void CopyFileWithOverwrite(string sourcePath, string destinationPath, bool overwrite = false);
        void AppendText(string path, string contents);
        void GrantAccess(string path, string identity, bool recursive);
    }
}
