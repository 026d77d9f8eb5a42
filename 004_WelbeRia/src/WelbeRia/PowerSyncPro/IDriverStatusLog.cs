/*
 * Logging contract for export work, with skip, info, warning and error levels. Overloads identify
 * the affected object either by an ExportObjectCommand or by plain names and GUIDs of the source
 * and target objects, optionally with a detail string and an exception. LogOnlyWarning and
 * LogErrorLocalOnly take only a message and an exception, with no object.
 */
using WelbeRia.PowerSyncPro.Driver.Data.ExportCommand;

namespace WelbeRia.PowerSyncPro
{
    public interface IDriverStatusLog
    {
        void LogSkip(string message, ExportObjectCommand exportObjectCommand);
        /// <summary>
        /// This is the only LogError overload that takes a plain name instead of an
        /// ExportObjectCommand.
        /// </summary>
        void LogError(string message, string name, string messageDetail, Exception exception);
        void LogError(string message, ExportObjectCommand exportObjectCommand, string messageDetail, Exception exception);
        void LogError(string message, ExportObjectCommand exportObjectCommand);
        void LogOnlyWarning(string message, Exception ex);

        void LogWarning(string message, ExportObjectCommand exportObjectCommand, string messageDetail, Exception exception);

        void LogWarning(string message, string messageDetail);
        
        
        void LogInfo(string message, ExportObjectCommand exportObjectCommand, string messageDetail);
        void LogWarning(string message, ExportObjectCommand exportObjectCommand);
        void LogInfo(string message, ExportObjectCommand exportObjectCommand);
        void LogError(string message, ExportObjectCommand exportObjectCommand, string messageDetail);
        void LogWarning(string message, ExportObjectCommand exportObjectCommand, string messageDetail);
        
        void LogInfo(string message, string objectName, string messageDetail);
        
        /// <summary>
        /// Source and target are each given as a name and GUID pair, source first.
        /// </summary>
        void LogSkip(string message, string sourceObjectName, string sourceObjectGuid, string targetObjectName, string targetObjectGuid);
        void LogInfo(string message, string sourceObjectName, string sourceObjectGuid, string targetObjectName, string targetObjectGuid);
        /// <summary>
        /// Its second parameter is named objectName although it sits in the source slot, whereas
        /// LogSkip and LogInfo call that slot sourceObjectName.
        /// </summary>
        void LogWarning(string message, string objectName, string sourceObjectGuid, string targetObjectName, string targetObjectGuid, string messageDetail, Exception exception);
        void LogWarning(string message, string objectName, string messageDetail, Exception exception);
        void LogErrorLocalOnly(string message, Exception ex);
    }
}
