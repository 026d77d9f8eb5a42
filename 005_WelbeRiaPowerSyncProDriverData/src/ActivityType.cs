/*
 * Defines the activity kinds as a protobuf enum. Each member keeps its schema name through
 * OriginalName, while the number is what gets serialized. Changing a number therefore breaks
 * compatibility with peers built from the same schema.
 */
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
namespace WelbeRia.PowerSyncPro.Driver.Data {

#region Enums
  /// <summary>
  /// Activity type
  /// </summary>
  public enum ActivityType {
    /// <summary>
    /// Zero is the protobuf default, so an unset activity field reads back as AdImportObjects.
    /// </summary>
    [pbr::OriginalName("AD_IMPORT_OBJECTS")] AdImportObjects = 0,
    [pbr::OriginalName("AD_REFRESH_SCHEMA")] AdRefreshSchema = 1,
    [pbr::OriginalName("AD_EXPORT_OBJECTS")] AdExportObjects = 2,
    [pbr::OriginalName("AD_IMPORT_CONTAINERS")] AdImportContainers = 3,
    [pbr::OriginalName("AD_PASSWORD_SYNC")] AdPasswordSync = 4,
    [pbr::OriginalName("AD_SID_HISTORY_SYNC")] AdSidHistorySync = 5,
    /// <summary>
    /// Common activity types
    /// </summary>
    [pbr::OriginalName("AGENT_NEW_CERTIFICATE")] AgentNewCertificate = 6,
    [pbr::OriginalName("AGENT_NOTIFY_SETTER_CERTS")] AgentNotifySetterCerts = 7,
    /// <summary>
    /// The agent is not approved
    /// </summary>
    [pbr::OriginalName("AGENT_NOT_APPROVED")] AgentNotApproved = 8,
  }

  #endregion

}

#endregion Designer generated code
