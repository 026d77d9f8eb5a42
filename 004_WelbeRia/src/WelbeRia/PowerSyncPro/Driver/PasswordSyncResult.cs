/*
 * Reports only whether a password sync succeeded, which is false unless set.
 */
namespace WelbeRia.PowerSyncPro.Driver;

public class PasswordSyncResult
{
    public bool WasSuccessful { get; set; }
}
