#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
namespace WelbeRia.PowerSyncPro.Driver.Data {

#region Enums
  /// <summary>
  /// An enumeration for the type of ObjectsContainerMessage
  /// </summary>
  public enum ImportContainersMessageType {
    /// <summary>
    /// Container initialization
    /// </summary>
    [pbr::OriginalName("INIT")] Init = 0,
    /// <summary>
    /// An object container follows
    /// </summary>
    [pbr::OriginalName("CONTAINER")] Container = 1,
    /// <summary>
    /// No more object containers, ContainersCount indicates how many containers were processed
    /// </summary>
    [pbr::OriginalName("CONTAINERS_COMPLETE")] ContainersComplete = 2,
  }

  #endregion
}

#endregion Designer generated code
