/*
 * Holder for the domain and user name parts of an account name; both start null and are set
 * independently.
 */
namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;

public class UserInfo
{
    private string domain;
    private string username;

    public UserInfo(){ }

    public string Domain
    {
        get { return domain; }
        set { domain = value; }
    }

    public string Username
    {
        get { return username; }
        set { username = value; }
    }
}
