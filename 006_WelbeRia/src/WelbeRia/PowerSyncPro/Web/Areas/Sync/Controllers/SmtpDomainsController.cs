/*
 * Serves the SMTP domain pages in the "sync" area: a full index view, an edit modal partial and
 * two CSV downloads. The index and modal both load every directory for selection, and the modal
 * also loads one domain by id. All data comes from the two injected app services; the actions only
 * shape the HTTP response. Each action is marked UnitOfWork(false), which in ABP makes its unit of
 * work non-transactional.
 */
using Abp.Application.Services.Dto;
using Abp.AspNetCore.Mvc.Authorization;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.DirectoriesConfig;
using Microsoft.AspNetCore.Mvc;
using System.Text;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class SmtpDomainsController : PowerSyncProControllerBase
    {
        private readonly ISmtpDomainsAppService _smtpDomainsAppService;
        private readonly IDirectoriesAppService _directoriesAppService;

        public SmtpDomainsController(
            ISmtpDomainsAppService smtpDomainsAppService,
            IDirectoriesAppService directoriesAppService)
        {
            _smtpDomainsAppService = smtpDomainsAppService;
            _directoriesAppService = directoriesAppService;
        }

        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            var viewModel = new SmtpDomainsViewModel();

            // Get directory list for selection
            var directories = await _directoriesAppService.GetAll(new GetDirectoriesRequest { MaxResultCount = int.MaxValue });
            // MaxResultCount of int.MaxValue asks for all directories in one page, so the
            // selection list is not cut short by paging.
            viewModel.DirectoryList.AddRange(directories.Items);

            return View(viewModel);
        }

        [UnitOfWork(false)]
        public async Task<ActionResult> EditModal(int smtpDomainId)
        {
            var viewModel = new EditSmtpDomainViewModel();

            // Get directory list for selection
            var directories = await _directoriesAppService.GetAll(new GetDirectoriesRequest { MaxResultCount = int.MaxValue });
            viewModel.DirectoryList.AddRange(directories.Items);

            var smtpDomain = await _smtpDomainsAppService.Get(smtpDomainId);
            viewModel.SmtpDomain = smtpDomain;
            // Returns the _EditModal partial without a layout, giving HTML for a modal rather than
            // a whole page.
            return PartialView("_EditModal", viewModel);
        }

        [UnitOfWork(false)]
        public IActionResult DownLoadTemplate()
        {
            var csvData = _smtpDomainsAppService.GetExampleCsv();
            // Encoding.UTF8.GetBytes writes no byte-order mark, only the string's UTF-8 bytes.
            var buffer = Encoding.UTF8.GetBytes(csvData);
            var mimeType = "text/csv";
            var filename = $"SmtpDomainImportTemplate.csv";
            // Passing a file name makes the response an attachment, so the browser downloads it
            // under that name.
            return File(buffer, mimeType, filename);
        }

        [UnitOfWork(false)]
        public async Task<IActionResult> DownLoadAsCsv(GetSmtpDomainsRequest request)
        {
            var csvData = await _smtpDomainsAppService.ToDownloadCsv(request);
            var buffer = Encoding.UTF8.GetBytes(csvData);
            var mimeType = "text/csv";
            var filename = $"SmtpDomainList.csv";
            return File(buffer, mimeType, filename);
        }
    }
}
