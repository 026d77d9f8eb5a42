using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;

namespace WelbeRia.PowerSyncPro.DirectoryConfig;

public enum DirectoryType
{
    None = 0,
    ActiveDirectory = 1,
    EntraId = 2,
    VeloCloud = 3
}

public enum DirectoryDirectionType
{
    Source,
    Target,
    Targets
}

public static class DirectoryAppConstants
{
}

public interface IDirectoriesAppService : IApplicationService
{
    Task<PagedResultDto<DirectoryDto>> GetAll(GetDirectoriesRequest input);

    Task<ListResultDto<DirectoryDto>> GetAll();

    Task<PagedResultDto<DirectoryDto>> GetDirectories(GetDirectoriesRequest input);

    Task<PagedResultDto<DirectoryDto>> GetFilteredOperationalDirectoriesConfigsAsync(GetDirectoriesRequest input);

    Task<DirectoryEditViewDto> Get(int id);

    Task<Dictionary<int, string>> GetDirectoryIdNames();

    Task<IReadOnlyList<DirectoryDto>> GetDirectoriesListAsync();

    Task<string> GetDirectoryName(GetDirectoryNameRequest input, DirectoryDirectionType direction);

    Task<IEnumerable<string>> GetActiveDirectoryAttributes();
}

public interface IDirectoryTypesAppService : IApplicationService
{
    IReadOnlyList<DirectoryTypeDto> GetAllDirectoryTypes();

    IReadOnlyList<DirectoryTypeDto> GetAll();
}

public interface ISmtpDomainsAppService : IApplicationService
{
    Task<CreateOrEditSmtpDomainDto> Get(int id);

    string GetExampleCsv();

    Task<string> ToDownloadCsv(GetSmtpDomainsRequest input);
}

public interface IDirectoryIgnoredObjectsAppService : IApplicationService
{
    Task<DirectoryIgnoredObjectDto> Get(Guid id);
}
