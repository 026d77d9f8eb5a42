using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.SimpleExpressions.Dto;

/// <summary>An expression or a template of one, as the pages list them; templates are keyed by Guid.</summary>
public class SimpleExpressionDto : EntityDto<Guid>
{
    public string Name { get; set; }
}

public class RewriteFunctionDto : EntityDto
{
    public string Name { get; set; }
}

public class MatchTypeDto : EntityDto
{
    public string Name { get; set; }
}

public class GetSimpleExpressionsRequest : PagedResultRequestDto
{
}
