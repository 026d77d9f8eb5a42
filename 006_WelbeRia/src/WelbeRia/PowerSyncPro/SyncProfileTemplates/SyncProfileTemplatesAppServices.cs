using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.SyncProfileTemplates.Dto;

namespace WelbeRia.PowerSyncPro.SyncProfileTemplates;

public interface ISyncProfileTemplateAppService : IApplicationService
{
    Task<ListResultDto<SyncProfileTemplateDto>> GetAll();

    Task<CreateOrEditSyncTemplateDto> Get(Guid id);
}

public interface ISimpleExpressionTemplateAppService : IApplicationService
{
    Task<PagedResultDto<SimpleExpressionTemplateDto>> GetAll(GetSimpleExpressionTemplatesRequest input);

    Task<SimpleExpressionTemplateDto> Get(Guid id);
}

public interface IComplexExpressionTemplateAppService : IApplicationService
{
    Task<EditComplexExpressionTemplateDto> Get(Guid id);

    Task<ListResultDto<ComplexExpressionTemplateDto>> GetAll(GetComplexExpressionTemplatesForTypeRequest input);

    Task<string> GetExpressionCode(EntityDto<Guid> input);
}
