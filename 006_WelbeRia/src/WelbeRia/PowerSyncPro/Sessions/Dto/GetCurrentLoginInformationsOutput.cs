namespace WelbeRia.PowerSyncPro.Sessions.Dto;

public class GetCurrentLoginInformationsOutput
{
    public UserLoginInfoDto User { get; set; }

    public TenantLoginInfoDto Tenant { get; set; }
}

public class UserLoginInfoDto
{
    public string UserName { get; set; }
}

public class TenantLoginInfoDto
{
    public string TenancyName { get; set; }
}
