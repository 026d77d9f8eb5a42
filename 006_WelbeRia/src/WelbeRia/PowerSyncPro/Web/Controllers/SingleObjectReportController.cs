/*
 * Serves the single-object report pages. The index action loads all directories into the view
 * model. The modal action fetches one object's report, from either the target side or the source
 * side depending on a flag, and renders it as a partial view. Both actions only pass data between
 * the injected application services and the views, and keep no state between requests.
 */
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Web.Models.SingleObjectReport;
using Microsoft.AspNetCore.Mvc;
using System;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.SingleObjectReport;

namespace WelbeRia.PowerSyncPro.Web.Controllers
{
    public class SingleObjectReportController : PowerSyncProControllerBase
    {
        private readonly IDirectoriesAppService _directoriesAppService;
        private readonly ISingleObjectReportAppService _singleObjectReportAppService;

        public SingleObjectReportController(IDirectoriesAppService directoriesAppService, ISingleObjectReportAppService singleObjectReportAppService)
        {
            _directoriesAppService = directoriesAppService;
            _singleObjectReportAppService = singleObjectReportAppService;
        }
        public async Task<ActionResult> Index()
        {
            var viewModel = new SingleObjectReportViewModel();

            // MaxResultCount is set to int.MaxValue so that this paged request returns every
            // directory in one page.
            var directoryList = await _directoriesAppService.GetAll(new GetDirectoriesRequest(){ MaxResultCount = int.MaxValue});

            viewModel.DirectoriesJson = directoryList.Items;

            return View(viewModel);
        }
        

        public async Task<ActionResult> SourceDetailViewModal(Guid id, bool showAsTarget)
        {
            var viewModel = new SingleObjectReportDetailViewModel();
            
            // showAsTarget chooses which service method builds the report, and the same id is
            // wrapped in an EntityDto for both.
            var singleObjectReport = showAsTarget ? 
                            await _singleObjectReportAppService.GetDetailsForTargetAsEntityDto(new EntityDto<Guid>
                            {
                                Id = id
                            })
                        : await _singleObjectReportAppService.GetDetailsForSourceAsEntityDto(new EntityDto<Guid>
                            {
                                Id = id
                            });
            
            viewModel.ObjectReport = singleObjectReport;
            viewModel.ShowAsTarget = showAsTarget;
            viewModel.SelectedId = id; 

            // Renders the partial view named "_DetailView" rather than a view named after this
            // action. ShowAsTarget and SelectedId go with the report so the view knows which side
            // and object were asked for.
            return View("_DetailView",viewModel);
        }
    }
}
