using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;

namespace WelbeRia.PowerSyncPro.SimpleExpressions;

public interface ISimpleExpressionsAppService : IApplicationService
{
    Task<ListResultDto<SimpleExpressionDto>> GetAll();

    Task<PagedResultDto<SimpleExpressionDto>> GetAll(GetSimpleExpressionsRequest input);

    Task<ListResultDto<SimpleExpressionDto>> GetAllForDataTablesAsync();

    Task<PagedResultDto<SimpleExpressionDto>> GetSimpleExpressionsAsync(GetSimpleExpressionsRequest input);

    Task<SimpleExpressionDto> GetAsync(int id);

    Task<string> GenerateAsCsv(GetSimpleExpressionsRequest input);
}

public interface IRewriteFunctionsAppService : IApplicationService
{
    Task<ListResultDto<RewriteFunctionDto>> GetAll();

    Task<ListResultDto<RewriteFunctionDto>> GetAllForDataTablesAsync();
}
