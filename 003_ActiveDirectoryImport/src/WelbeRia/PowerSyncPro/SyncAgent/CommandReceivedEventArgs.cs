/*
 * Carries one activity the server requested, with its correlation id, decrypted extra data,
 * directory and logging flag, to event subscribers.
 */
using WelbeRia.PowerSyncPro.Driver.Data;


namespace WelbeRia.PowerSyncPro.SyncAgent;


public class CommandReceivedEventArgs : EventArgs
{
    public ActivityType ActivityRequested { get; set; }
    
    public string? CommandCorrelationId { get; set; }

    public byte[]? ExtraData { get; set; }

    public string? DirectoryName { get; set; }
    
    public bool LogInfoMessages { get; set; }
}
