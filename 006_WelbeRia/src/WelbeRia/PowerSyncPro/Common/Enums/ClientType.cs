namespace WelbeRia.PowerSyncPro.Common.Enums;

public enum ClientType
{
    PasswordProfile
}
