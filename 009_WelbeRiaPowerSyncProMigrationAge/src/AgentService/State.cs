/*
 * Protobuf-generated enum of the agent service states carried by the status stream; the monitoring
 * event sink maps each state to a set of tray menu flags.
 */
using pbr = global::Google.Protobuf.Reflection;

#region Designer generated code
namespace WelbeRia.PowerSyncPro.MigrationAgent.AgentService {
  public enum State {
    [pbr::OriginalName("IDLE")] Idle = 0,
    [pbr::OriginalName("BUSY")] Busy = 1,
    [pbr::OriginalName("WAITING")] Waiting = 2,
    [pbr::OriginalName("NOTREGISTERED")] Notregistered = 3,
  }

}
#endregion Designer generated code
