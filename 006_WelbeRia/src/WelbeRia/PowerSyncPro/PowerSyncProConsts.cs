namespace WelbeRia.PowerSyncPro;

public static class PowerSyncProConsts
{
    public const string LocalizationSourceName = "PowerSyncPro";

    public const string ConnectionStringName = "Default";
}

public static class AppConsts
{
    /// <summary>Login name shown when no user is signed in.</summary>
    public const string DefaultUserLogin = "admin";
}
