/*
 * Builds and exposes the protobuf file descriptor for the password sync messages. The static
 * constructor joins a series of string pieces and decodes them from Base64 into the serialized
 * descriptor bytes. It then passes those bytes to FileDescriptor.FromGeneratedCode, together with
 * the CommonMessageObjects descriptor it depends on and the CLR types to bind. The result is
 * stored once in a private static field and read through the Descriptor property, and the CLR runs
 * that constructor once, before the first use of any static member.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace WelbeRia.PowerSyncPro.Driver.Data {
  /// <summary>Holder for reflection information generated from RemotePasswordSync.proto</summary>
  public static class RemotePasswordSyncReflection {

    #region Descriptor
    /// <summary>
    /// Returns the descriptor built in the static constructor. That constructor has always finished
    /// before this getter runs; if it threw, every later use of the class throws
    /// TypeInitializationException instead of returning null.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor; no shown code writes it anywhere else.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    static RemotePasswordSyncReflection()
    {
      // The pieces are joined in the listed order before decoding, because Base64 is decoded over
      // the whole string. Reordering or dropping a piece changes the bytes or makes
      // FromBase64String throw FormatException, which would then surface as a type initialization
      // failure.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(15745) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(15866) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(15987) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(16108) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(16229) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(16350) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(16471) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(16592) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(16713) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(16834) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(16955) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(17076) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(17197) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(17318) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(17439) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(17560) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(17681) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(17802) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(17923) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(18044) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(18165) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(18286) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(18407) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(18528) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(18649) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(18770) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(18891) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(19012) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(19133) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(19254) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(19375) + A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(1695));
      // FromGeneratedCode parses the bytes and links them against the dependency array, so
      // CommonMessageObjectsReflection.Descriptor is initialized first. The type info tree binds
      // one enum, PasswordSyncActivityType, and six message types, each with its Parser and an
      // array of property names. Those arrays must match each message's fields in the descriptor
      // in count and order, or binding fails during initialization. The four trailing nulls per
      // message mean no oneofs, nested enums, extensions or nested types, and the null at the top
      // level means the file declares no extensions.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::WelbeRia.PowerSyncPro.Driver.Data.CommonMessageObjectsReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncActivityType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncRequest), global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncRequest.Parser, new[]{ A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(8113), A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(19496), A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(19529) }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncCommand), global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncCommand.Parser, new[]{ A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(19496) }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncResultMessage), global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncResultMessage.Parser, new[]{ A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(8113), A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(19496) }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncControlMessage), global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncControlMessage.Parser, new[]{ A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(19552), A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(19496) }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentRequestMessage), global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentRequestMessage.Parser, new[]{ A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(8113) }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentResponseMessage), global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentResponseMessage.Parser, new[]{ A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(19496) }, null, null, null, null)
          }));
    }
    #endregion

  }
}
#endregion Designer generated code
