using Abp.Application.Services;
using WelbeRia.PowerSyncPro.WhatIf.Dto;

namespace WelbeRia.PowerSyncPro.WhatIf;

public interface IWhatIfAppService : IApplicationService
{
    Task<WhatIfObjectDto> GetObject(GetWhatIfObjectRequest input);

    Task<string> DownloadWhatIfCsvData(GetWhatIfObjectsRequest input);
}
