/*
 * Logging contract for real-time password sync. Depending on the overload, the object is
 * identified by target GUID, target name, SAM account name or request id.
 */
namespace WelbeRia.PowerSyncPro
{
    public interface IRealTimePasswordSyncLog
    {
        void LogError(string message, string targetObjectGuid, Exception ex);
        void LogError(string message, string requestId);
        void LogInfo(string message, string targetObjectName);
        void LogSkip(string message, string targetObjectGuid, string targetSamAccountName);
        void LogWarning(string message, string targetObjectName, Exception ex);
    }
}
