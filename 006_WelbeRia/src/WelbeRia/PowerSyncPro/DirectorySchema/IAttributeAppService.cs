using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.DirectorySchema.Dto;

namespace WelbeRia.PowerSyncPro.DirectorySchema;

public interface IAttributeAppService : IApplicationService
{
    Task<ListResultDto<AttributeDto>> GetAttributeForDirectoryType(GetAttributesForDirectoryTypeRequest input);

    Task<ListResultDto<AttributeDto>> GetAttributesForDirectoryType(GetAttributesForDirectoryTypeRequest input);

    Task<ListResultDto<AttributeDto>> GetAttributesForDirectory(GetAttributesForDirectoryRequest input);

    Task<ListResultDto<AttributeDto>> GetAll(GetAttributesForDirectoryRequest input);

    Task<ListResultDto<AttributeDto>> GetAttributesAsync(GetAttributesForDirectoryRequest input);
}
