namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;

public static class ActiveDirectoryUserHelper
{
    public static UserInfo GetUserInfo(string userInfo)
    {
        UserInfo result = new UserInfo();

        if (userInfo != null)
        {
            if (userInfo.Contains(@"\"))
            {
                // Text after a second backslash is dropped, and a leading backslash leaves Domain
                // empty.
                string[] split = userInfo.Split(@"\");
                if (split.Length > 1)
                {
                    result.Domain = split[0];
                    result.Username = split[1];
                }
                else
                {
                    result.Username = userInfo;
                }
            }
            else
            {
                // Without an "@" the whole input becomes Username and Domain stays null; "a@b@c"
                // gives Username a and Domain b.
                string[] split = userInfo.Split("@");
                if (split.Length > 1)
                {
                    result.Domain = split[1];
                    result.Username = split[0];
                }
                else
                {
                    result.Username = userInfo;
                }
            }
        }
        return result;
    }
}
