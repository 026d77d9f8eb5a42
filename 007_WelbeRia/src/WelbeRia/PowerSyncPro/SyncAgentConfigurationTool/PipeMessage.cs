/*
 * Immutable pairing of a message type with its string payload.
 */
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool;

namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool
{
    public record PipeMessage (PipeMessageType Type, string Data);
}
