#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
namespace WelbeRia.PowerSyncPro.Driver.Data {

#region Enums
  /// <summary>
  /// An enumeration for the type of SchemaRunnerMessage
  /// </summary>
  public enum SchemaRunnerMessageType {
    /// <summary>
    /// An object is being sent to the platform plugin that has the ADS_IS_ADDRESSBOOK_VISIBLE attribute
    /// </summary>
    [pbr::OriginalName("SEND_OBJECT_ADDRESS_BOOK")] SendObjectAddressBook = 0,
    /// <summary>
    /// The next object is being sent to the platform plugin that has an attribute
    /// </summary>
    [pbr::OriginalName("SEND_OBJECT_ATTRIBUTE")] SendObjectAttribute = 1,
    /// <summary>
    /// Information about the Refresh object. This object is sent first in the stream.
    /// </summary>
    [pbr::OriginalName("SEND_OBJECT_REFRESH_HEADER")] SendObjectRefreshHeader = 2,
    /// <summary>
    /// The stream has now been completed, the last SchemaRunnerMessage sent.
    /// </summary>
    [pbr::OriginalName("SEND_OBJECT_COMPLETE")] SendObjectComplete = 3,
  }

  #endregion

}

#endregion Designer generated code
