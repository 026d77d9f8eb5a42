/*
 * Contract over a registry key: reading and deleting named values, typed writes, flushing, and
 * opening the key read-only or writable.
 */
namespace ServiceDiscovery
{
    using Microsoft.Win32;
    using System.Diagnostics.CodeAnalysis;

    public interface IRegistryStore
    {
        void DeleteValue(string name);
        /// <summary>
        /// Returns object, so callers must cast the result to the type that was written.
        /// </summary>
        object ReadValue(string name);
        void WriteValue(string name, string value);
        void WriteValue(string name, bool value);
        void WriteValue(string name, byte[] value);
        void WriteValue(string name, string[] value);
        void Flush();
        /// <summary>
        /// RegistryKey is disposable, so the caller should dispose the returned key.
        /// </summary>
        RegistryKey OpenKey(bool writable);

        [ExcludeFromCodeCoverage]
        void WriteValue(string name, int value);
    }
}
