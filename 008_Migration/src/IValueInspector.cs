/*
 * Declares the contract DeviceUnjoiner fulfils: reading join state, leaving directories, recording
 * tenant join info.
 */
namespace Migration;

internal interface IValueInspector
{
    void Register(string tenantId, DirectoryType directoryType, ILoggingContext logger);
    (bool isJoined, bool isDomainJoined) Inspect(ILoggingContext logger);
    void Notify(string tenantName, string tenantId, ILoggingContext logger);
}
