namespace WelbeRia.PowerSyncPro.Web.Url;

public static class PowerSyncProUrlHelper
{
    /// <summary>The text in Unicode normalization form C, as the container tree shows it.</summary>
    public static string Mvc__GetUnicodeString(string value)
    {
        return value?.Normalize();
    }
}
