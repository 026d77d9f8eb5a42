#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace WelbeRia.PowerSyncPro.Driver.Data {

  #region Enums
  /// <summary>
  /// In proto3 a zero value is not written to the wire, so an unset field reads back as
  /// AdImportService.
  /// </summary>
  public enum RemoteAgentType {
    [pbr::OriginalName("AD_IMPORT_SERVICE")] AdImportService = 0,
    [pbr::OriginalName("PROXY_SERVICE")] ProxyService = 1,
    [pbr::OriginalName("AD_PASSWORD_CHANGE")] AdPasswordChange = 2,
  }

  /// <summary>
  /// Numbers differ from the same-named members of ActivityType (AgentNewCertificate is 0 here but
  /// 6 there), so converting between the two needs a name mapping, not a cast.
  /// </summary>
  public enum PasswordSyncActivityType {
    [pbr::OriginalName("AGENT_NEW_CERTIFICATE")] AgentNewCertificate = 0,
    [pbr::OriginalName("AGENT_NOTIFY_SETTER_CERTS")] AgentNotifySetterCerts = 1,
    [pbr::OriginalName("TRANSLATE_HEADER")] TranslateHeader = 2,
    [pbr::OriginalName("SYNC_PASSWORD")] SyncPassword = 3,
    [pbr::OriginalName("UNEXPECTED_ERROR")] UnexpectedError = 4,
    [pbr::OriginalName("NOT_APPROVED")] NotApproved = 5,
  }

  public enum ActivityType {
    [pbr::OriginalName("AD_IMPORT_OBJECTS")] AdImportObjects = 0,
    [pbr::OriginalName("AD_REFRESH_SCHEMA")] AdRefreshSchema = 1,
    [pbr::OriginalName("AD_EXPORT_OBJECTS")] AdExportObjects = 2,
    [pbr::OriginalName("AD_IMPORT_CONTAINERS")] AdImportContainers = 3,
    [pbr::OriginalName("AD_PASSWORD_SYNC")] AdPasswordSync = 4,
    [pbr::OriginalName("AD_SID_HISTORY_SYNC")] AdSidHistorySync = 5,
    [pbr::OriginalName("AGENT_NEW_CERTIFICATE")] AgentNewCertificate = 6,
    [pbr::OriginalName("AGENT_NOTIFY_SETTER_CERTS")] AgentNotifySetterCerts = 7,
    [pbr::OriginalName("AGENT_NOT_APPROVED")] AgentNotApproved = 8,
  }

  /// <summary>
  /// The integer values are what travel on the wire, so renumbering a member breaks messages
  /// exchanged with peers built from the existing schema.
  /// </summary>
  public enum ImportObjectsMessageType {
    [pbr::OriginalName("OBJECT_INIT")] ObjectInit = 0,
    [pbr::OriginalName("USN")] Usn = 1,
    [pbr::OriginalName("NEW_OBJECT")] NewObject = 2,
    [pbr::OriginalName("NEW_OBJECTS_DONE")] NewObjectsDone = 3,
    [pbr::OriginalName("CHANGED_OBJECT")] ChangedObject = 4,
    [pbr::OriginalName("CHANGED_OBJECTS_DONE")] ChangedObjectsDone = 5,
    [pbr::OriginalName("DELETED_OBJECT")] DeletedObject = 6,
    [pbr::OriginalName("DELETED_OBJECTS_DONE")] DeletedObjectsDone = 7,
    [pbr::OriginalName("OBJECT_RANGED_VALUES")] ObjectRangedValues = 8,
  }

  public enum SchemaRunnerMessageType {
    [pbr::OriginalName("SEND_OBJECT_ADDRESS_BOOK")] SendObjectAddressBook = 0,
    [pbr::OriginalName("SEND_OBJECT_ATTRIBUTE")] SendObjectAttribute = 1,
    [pbr::OriginalName("SEND_OBJECT_REFRESH_HEADER")] SendObjectRefreshHeader = 2,
    [pbr::OriginalName("SEND_OBJECT_COMPLETE")] SendObjectComplete = 3,
  }

  public enum ImportContainersMessageType {
    [pbr::OriginalName("INIT")] Init = 0,
    [pbr::OriginalName("CONTAINER")] Container = 1,
    [pbr::OriginalName("CONTAINERS_COMPLETE")] ContainersComplete = 2,
  }

  /// <summary>
  /// LogPasswordData was given 3 after Completion rather than being placed in order, which keeps
  /// the earlier values stable.
  /// </summary>
  public enum RemoteLoggingMessageType {
    [pbr::OriginalName("INIT")] Init = 0,
    [pbr::OriginalName("LOG_DATA")] LogData = 1,
    [pbr::OriginalName("COMPLETION")] Completion = 2,
    [pbr::OriginalName("LOG_PASSWORD_DATA")] LogPasswordData = 3,
  }

  #endregion

}

#endregion Designer generated code
