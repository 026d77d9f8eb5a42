using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.Logging.Dtos;

public class ServerityDto : EntityDto
{
    public string Name { get; set; }
}

public class JobTypeDto : EntityDto
{
    public string Name { get; set; }
}

public class GetLogsRequest : PagedResultRequestDto
{
}
