using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.ComplexFunctions.Dto;

namespace WelbeRia.PowerSyncPro.ComplexFunctions;

public enum ComplexFunctionType
{
    AttributeMapping,
    DirectoryComplexFunction,
    DirectoryToAD,
    ExclusionCondition,
    OnlyAttributes,
    TargetFilter
}

public interface IComplexFunctionsAppService : IApplicationService
{
    ListResultDto<ComplexFunctionDto> GetAll();

    Task<ComplexFunctionDto> Get(EntityDto input);

    Task<EditComplexFunctionDto> GetForEdit(int id);

    Task<string> ExportDataAsCsv(GetComplexFunctionsRequest input);

    Task<ListResultDto<ComplexFunctionDto>> GetComplexFunctionsAsync(GetComplexFunctionsForSyncProfileRequest input);

    Task<ListResultDto<ComplexFunctionDto>> GetComplexFunctionsForSyncProfile(GetComplexFunctionsForSyncProfileRequest input);

    Task<ListResultDto<ComplexFunctionDto>> GetScopingExpressionsForDirectory(GetScopingExpressionsForDirectoryRequest input);
}
