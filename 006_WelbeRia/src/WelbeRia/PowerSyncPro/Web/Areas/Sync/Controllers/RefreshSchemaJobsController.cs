/*
 * Renders the refresh schema jobs page in the sync area. Index gets all directories from the
 * directories service and adds them to the view model as its Sources list.
 */
using Abp.Application.Services.Dto;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class RefreshSchemaJobsController : PowerSyncProControllerBase
    {
        private readonly IDirectoriesAppService _DirectoriesAppService;
        public RefreshSchemaJobsController(IDirectoriesAppService directoriesAppService)
        {
            _DirectoriesAppService = directoriesAppService;
        }

        /// <summary>
        /// ABP's UnitOfWork(false) makes this action's unit of work non-transactional.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            RefreshSchemaJobViewModel model = new RefreshSchemaJobViewModel
            {
            };
            // A MaxResultCount of int.MaxValue fetches every directory in one page. The result is
            // awaited, so despite its name sourceTask holds the paged result, and its Items are
            // appended to Sources.
            var sourceTask = await _DirectoriesAppService.GetDirectories(new GetDirectoriesRequest { MaxResultCount=int.MaxValue});
            model.Sources.AddRange(sourceTask.Items);
            return View(model);
        }
    }
}
