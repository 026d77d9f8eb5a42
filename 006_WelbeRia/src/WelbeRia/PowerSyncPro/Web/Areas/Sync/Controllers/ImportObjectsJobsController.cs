/*
 * Renders the sync area's import-objects jobs page. The action fetches every directory from the
 * directories app service and adds them to the view model as source directories before returning
 * the view.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class ImportObjectsJobsController : PowerSyncProControllerBase
    {
        private readonly IDirectoriesAppService _directoriesAppServicee;
        public ImportObjectsJobsController(IDirectoriesAppService directoriesAppServicee)
        {
            _directoriesAppServicee = directoriesAppServicee;
        }

        /// <summary>
        /// The false argument makes this action's unit of work non-transactional.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            var viewModel = new ImportObjectsJobsViewModel();

            // Setting MaxResultCount to int.MaxValue asks for all directories in one page instead
            // of a default page size.
            var result = await _directoriesAppServicee.GetDirectories(new GetDirectoriesRequest { MaxResultCount = int.MaxValue });
            viewModel.SourceDirectories.AddRange(result.Items);

            return View(viewModel);
        }
    }
}
