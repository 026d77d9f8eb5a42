/*
 * Protobuf enum of remote agent kinds; the serialized numbers 0 to 2 must stay stable for peers.
 */
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
namespace WelbeRia.PowerSyncPro.Driver.Data {

#region Enums
  /// <summary>
  /// The remote agent type
  /// </summary>
  public enum RemoteAgentType {
    /// <summary>
    /// Zero is the default that an unset field parses to.
    /// </summary>
    [pbr::OriginalName("AD_IMPORT_SERVICE")] AdImportService = 0,
    [pbr::OriginalName("PROXY_SERVICE")] ProxyService = 1,
    [pbr::OriginalName("AD_PASSWORD_CHANGE")] AdPasswordChange = 2,
  }

  #endregion
}

#endregion Designer generated code
