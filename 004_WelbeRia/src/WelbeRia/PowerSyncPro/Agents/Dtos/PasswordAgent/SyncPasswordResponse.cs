/*
 * Returns a SyncPasswordResult together with the RequestId it answers.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent
{
    public class SyncPasswordResponse
    {
        public SyncPasswordResult SyncPasswordResult { get; set; }
        public string RequestId { get; set; }
    }
}
