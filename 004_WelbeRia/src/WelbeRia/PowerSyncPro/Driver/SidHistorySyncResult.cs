/*
 * Reports whether a SID history sync succeeded, along with an error message.
 */
namespace WelbeRia.PowerSyncPro.Driver;

public class SidHistorySyncResult
{
    public bool WasSuccessful { get; set; }

    public string ErrorMessage { get; set; }
}
