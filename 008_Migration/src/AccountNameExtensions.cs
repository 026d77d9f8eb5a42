namespace Migration;

public static class AccountNameExtensions
{
    public static string? ResolveAccountName(this TimeUnit account, DialogBase principal)
    {
        var fqUsername = account.Get(CultureHolder.Culture);

        if (string.IsNullOrWhiteSpace(fqUsername))
            return fqUsername;

        return fqUsername + "#" + principal.Key;
    }
}
