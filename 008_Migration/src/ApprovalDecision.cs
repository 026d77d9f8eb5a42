/*
 * Declares a static list of string pairs and two protobuf enums for agent activities and agent
 * states. Each enum member keeps its .proto name through OriginalNameAttribute.
 */
namespace Migration
{
    internal sealed class TagList
    {
        /// <summary>
        /// Not assigned here, so it stays null until some code sets it.
        /// </summary>
        internal static System.Collections.Generic.List<System.ValueTuple<string, string>> Pairs;
    }
}
namespace WelbeRia.PowerSyncPro.MigrationAgent.AgentService
{
    public enum ActivityType
    {
        /// <summary>
        /// Zero is the proto3 default, so an unset activity field reads as Fetchrunbooks.
        /// </summary>
        [Google.Protobuf.Reflection.OriginalNameAttribute("FETCHRUNBOOKS")] Fetchrunbooks = 0, 
        [Google.Protobuf.Reflection.OriginalNameAttribute("MIGRATENOW")] Migratenow = 1, 
        [Google.Protobuf.Reflection.OriginalNameAttribute("REGISTER")] Register = 2
    }
    public enum State
    {
        /// <summary>
        /// An unset state field likewise reads as Idle.
        /// </summary>
        [Google.Protobuf.Reflection.OriginalNameAttribute("IDLE")] Idle = 0, 
        [Google.Protobuf.Reflection.OriginalNameAttribute("BUSY")] Busy = 1, 
        [Google.Protobuf.Reflection.OriginalNameAttribute("WAITING")] Waiting = 2, 
        [Google.Protobuf.Reflection.OriginalNameAttribute("NOTREGISTERED")] Notregistered = 3
    }
}
