#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
namespace WelbeRia.PowerSyncPro.Driver.Data {

#region Enums
  /// <summary>
  /// An enumeration for the type of ImportObjectsMessage
  /// </summary>
  public enum ImportObjectsMessageType {
    /// <summary>
    /// Object initialization
    /// </summary>
    [pbr::OriginalName("OBJECT_INIT")] ObjectInit = 0,
    /// <summary>
    /// Values are protobuf wire numbers. New, changed and deleted objects each end with their own
    /// DONE marker, so the values pair up as 2/3, 4/5 and 6/7. Renumbering any of them breaks peers
    /// built from the other definition.
    /// </summary>
    [pbr::OriginalName("USN")] Usn = 1,
    /// <summary>
    /// Indicates that the stream contains a new object
    /// </summary>
    [pbr::OriginalName("NEW_OBJECT")] NewObject = 2,
    /// <summary>
    /// Indicates that the stream contains no more new objects
    /// </summary>
    [pbr::OriginalName("NEW_OBJECTS_DONE")] NewObjectsDone = 3,
    /// <summary>
    /// Indicates that the stream contains an changed object
    /// </summary>
    [pbr::OriginalName("CHANGED_OBJECT")] ChangedObject = 4,
    /// <summary>
    /// Indicates that the stream contains no more changed objects
    /// </summary>
    [pbr::OriginalName("CHANGED_OBJECTS_DONE")] ChangedObjectsDone = 5,
    /// <summary>
    /// Indicates that the stream contains an deleted object
    /// </summary>
    [pbr::OriginalName("DELETED_OBJECT")] DeletedObject = 6,
    /// <summary>
    /// Indicates that the stream contains no more deleted objects
    /// </summary>
    [pbr::OriginalName("DELETED_OBJECTS_DONE")] DeletedObjectsDone = 7,
    /// <summary>
    /// Object with attributes that have a value comprising of several ranges
    /// </summary>
    [pbr::OriginalName("OBJECT_RANGED_VALUES")] ObjectRangedValues = 8,
  }

  #endregion

}

#endregion Designer generated code
