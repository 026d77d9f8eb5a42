namespace WelbeRia.PowerSyncPro.Directories;

public static class DistinguishedNameExtensions
{
    /// <summary>"corp.example.com" becomes "DC=corp,DC=example,DC=com"; a distinguished name stays as it is.</summary>
    public static string ToDistinguishedName(this string domainName)
    {
        if (string.IsNullOrEmpty(domainName) || domainName.Contains('='))
        {
            return domainName;
        }

        return string.Join(",", domainName.Split('.', StringSplitOptions.RemoveEmptyEntries).Select(part => "DC=" + part));
    }
}
