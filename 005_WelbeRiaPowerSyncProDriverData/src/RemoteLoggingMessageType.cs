/*
 * Protobuf enum tagging remote logging stream messages; only the numbers are serialized, so they
 * must stay fixed.
 */
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
namespace WelbeRia.PowerSyncPro.Driver.Data {

  #region Enums
  /// <summary>
  /// Remote logging message type
  /// </summary>
  public enum RemoteLoggingMessageType {
    /// <summary>
    /// An unset type field parses as Init.
    /// </summary>
    [pbr::OriginalName("INIT")] Init = 0,
    [pbr::OriginalName("LOG_DATA")] LogData = 1,
    [pbr::OriginalName("COMPLETION")] Completion = 2,
    [pbr::OriginalName("LOG_PASSWORD_DATA")] LogPasswordData = 3,
  }

  #endregion

}

#endregion Designer generated code
