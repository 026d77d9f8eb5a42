/*
 * Message type plus string payload carried over the pipe.
 */
namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;

public record PipeMessage(PipeMessageType Type, string Data);
