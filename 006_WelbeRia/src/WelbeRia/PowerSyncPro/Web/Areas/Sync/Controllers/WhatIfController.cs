/*
 * Serves three sync-area actions: a What If index page, a partial detail view for one object, and
 * a CSV download. Each action runs in a non-transactional unit of work and hands data access to
 * injected application services. Index can infer a missing directory id from the chosen sync
 * profile.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.WhatIf;
using System.Text;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.SyncProfiles;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using WelbeRia.PowerSyncPro.WhatIf;
using WelbeRia.PowerSyncPro.WhatIf.Dto;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers;

[Area("sync")]
public class WhatIfController : PowerSyncProControllerBase
{
    private readonly ISyncProfilesAppService _syncProfileAppService;
    private readonly IDirectoriesAppService _directoriesAppService;
    private readonly IWhatIfAppService _whatIfAppService;

    public WhatIfController(ISyncProfilesAppService syncProfileAppService, IDirectoriesAppService directoriesAppService,
        IWhatIfAppService whatIfAppService)
    {
        _syncProfileAppService = syncProfileAppService;
        _directoriesAppService = directoriesAppService;
        _whatIfAppService = whatIfAppService;
    }

    [UnitOfWork(isTransactional: false)]
    public async Task<IActionResult> Index([FromQuery] int? directoryId, [FromQuery] int? syncProfileId)
    {
        var viewModel = new WhatIfViewModel
        {
            SyncProfiles = (await _syncProfileAppService.GetAll(new GetSyncProfilesRequest {MaxResultCount = int.MaxValue}))
                .Items,
            Directories = (await _directoriesAppService.GetAll()).Items,
            DirectoryId = directoryId,
            SyncProfileId = syncProfileId,
        };

        if (viewModel.SyncProfileId.HasValue)
        {
            // ??= keeps an explicit directoryId. Otherwise it finds the profile with the given id
            // and picks the first directory whose name matches that profile's SourceDirectoryName,
            // using a case-sensitive comparison. For example, profile 5 with source "Corp" selects
            // the directory named "Corp". If either lookup finds nothing, DirectoryId stays null.
            viewModel.DirectoryId ??= viewModel.Directories?.FirstOrDefault(o => string.Equals(o.Name, viewModel
                    .SyncProfiles
                    ?.FirstOrDefault(p => p.Id == viewModel.SyncProfileId)
                    ?.SourceDirectoryName))
                ?.Id;
        }

        return View(viewModel);
    }

    [UnitOfWork(isTransactional: false)]
    public async Task<ActionResult> DetailViewModel(Guid id)
    {
        var viewmodel = new WhatIfObjectViewModel();
        viewmodel.FullObject = await _whatIfAppService.GetObject(new GetWhatIfObjectRequest{WhatIfObjectId = id});
        return PartialView("_DetailView", viewmodel);
    }

    [UnitOfWork(isTransactional: false)]
    public async Task<IActionResult> DownloadCsv(GetWhatIfObjectsRequest request)
    {
        var result = await _whatIfAppService.DownloadWhatIfCsvData(request);

        var data = result;
        // Encoding.UTF8.GetBytes writes no byte-order mark, and it throws if the service returns
        // null.
        var bytes = Encoding.UTF8.GetBytes(data);

        var contentType = "text/csv";
        var fileName = "PSP What If Report.csv";

        // Passing a file name makes the response an attachment download under that name.
        return this.File(bytes, contentType, fileName);
    }
}
