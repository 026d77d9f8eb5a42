#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
namespace WelbeRia.PowerSyncPro.Driver.Data {

#region Enums
  /// <summary>
  /// Activity requests from client or server
  /// </summary>
  public enum PasswordSyncActivityType {
    /// <summary>
    /// Common activity types
    /// </summary>
    [pbr::OriginalName("AGENT_NEW_CERTIFICATE")] AgentNewCertificate = 0,
    /// <summary>
    /// These names also appear in ActivityType with other numbers: AgentNotifySetterCerts is 1 here
    /// and 7 there. A value cannot be cast between the two enums and must be mapped by name.
    /// </summary>
    [pbr::OriginalName("AGENT_NOTIFY_SETTER_CERTS")] AgentNotifySetterCerts = 1,
    /// <summary>
    /// begin AD_PASSWORD_CHANGE specific activity types
    /// Request from master to translate password headers
    /// </summary>
    [pbr::OriginalName("TRANSLATE_HEADER")] TranslateHeader = 2,
    /// <summary>
    /// Request from master to sync password to connection
    /// </summary>
    [pbr::OriginalName("SYNC_PASSWORD")] SyncPassword = 3,
    /// <summary>
    /// Notify activity unexpected error
    /// </summary>
    [pbr::OriginalName("UNEXPECTED_ERROR")] UnexpectedError = 4,
    /// <summary>
    /// Notify activity has been rejected because account is not approved
    /// </summary>
    [pbr::OriginalName("NOT_APPROVED")] NotApproved = 5,
  }

  #endregion
}

#endregion Designer generated code
