using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.WhatIf.Dto;

public class WhatIfObjectDto : EntityDto<Guid>
{
}

public class GetWhatIfObjectRequest
{
    public Guid WhatIfObjectId { get; set; }
}

public class GetWhatIfObjectsRequest : PagedResultRequestDto
{
}
