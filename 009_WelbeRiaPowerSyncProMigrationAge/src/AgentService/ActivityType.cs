/*
 * Protobuf-generated enum of the activities the tray can ask the agent service to run; it is sent
 * in activity requests over the named pipe.
 */
using pbr = global::Google.Protobuf.Reflection;

#region Designer generated code
namespace WelbeRia.PowerSyncPro.MigrationAgent.AgentService {
  public enum ActivityType {
    [pbr::OriginalName("FETCHRUNBOOKS")] Fetchrunbooks = 0,
    [pbr::OriginalName("MIGRATENOW")] Migratenow = 1,
    [pbr::OriginalName("REGISTER")] Register = 2,
  }

}
#endregion Designer generated code
