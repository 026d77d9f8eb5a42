/*
 * Serves the MigrationAgent area's runbook pages: a runbook list page, edit and read-only modals,
 * a target-container picker and file downloads. Each action is a thin adapter that calls the
 * injected application services, places their results in a view model and returns a full view, a
 * partial view or a file. Actions share no state beyond the injected services, so they can be
 * called in any order. Every action runs in a non-transactional unit of work.
 */
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Directories;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.MigrationAgent;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models;
using WelbeRia.PowerSyncPro.SyncProfiles;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.Authorization;
using Microsoft.AspNetCore.Authorization;
using WelbeRia.PowerSyncPro.Core.VisualRunbooks;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers
{
    [Area("MigrationAgent")]
    public class RunbooksController : PowerSyncProControllerBase
    {
        private readonly IDirectoriesAppService _directoriesAppService;
        private readonly IRunbooksAppService _runbooksAppService;
        private readonly ISyncTargetContainerAppService _syncTargetContainerAppService;
        private readonly IRunbookFileDownloadAppService _runbookFileDownloadAppService;

        public RunbooksController(
            IDirectoriesAppService directoriesAppService,
            IRunbooksAppService runbooksAppService,
            ISyncTargetContainerAppService syncTargetContainerAppService,
            IRunbookFileDownloadAppService runbookFileDownloadAppService)
        {
            _directoriesAppService = directoriesAppService;
            _runbooksAppService = runbooksAppService;
            _syncTargetContainerAppService = syncTargetContainerAppService;
            _runbookFileDownloadAppService = runbookFileDownloadAppService;
        }

        /// <summary>
        /// ABP's UnitOfWork with isTransactional set to false, so this action does not open a
        /// database transaction.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            // Setting MaxResultCount to int.MaxValue asks for all directories in one page.
            var viewModel = new RunbooksViewModel
            {
                DirectoryList = (await _directoriesAppService.GetDirectories(
                        new DirectoryConfig.Dto.GetDirectoriesRequest { MaxResultCount = int.MaxValue }))
                    .Items,
            };

            return View(viewModel);
        }

        /// <summary>
        /// EditModal and ViewModal build the same model and differ only in the partial view they
        /// render, so a change to one model usually belongs in both.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<ActionResult> EditModal(Guid runbookId)
        {
            var model = new RunbooksEditModel()
            {
                DirectoryList = (await _directoriesAppService.GetDirectories(
                        new DirectoryConfig.Dto.GetDirectoriesRequest { MaxResultCount = int.MaxValue }))
                    .Items,
                RunbookDetails = await _runbooksAppService.GetRunbookForEdit(runbookId),
                AllPrerequisiteRunbooks =
                (await _runbooksAppService.GetRunbookPrerequisitesWhichMustCompleteBefore(
                    new GetRunbookPrerequisiteOptions() { RunbookId = runbookId }))
                .Items
            };

            return PartialView("_EditModal", model);
        }

        [UnitOfWork(false)]
        public async Task<ActionResult> ViewModal(Guid runbookId)
        {
            var model = new RunbooksEditModel()
            {
                DirectoryList = (await _directoriesAppService.GetDirectories(
                        new DirectoryConfig.Dto.GetDirectoriesRequest { MaxResultCount = int.MaxValue }))
                    .Items,
                RunbookDetails = await _runbooksAppService.GetRunbookForEdit(runbookId),
                AllPrerequisiteRunbooks =
                (await _runbooksAppService.GetRunbookPrerequisitesWhichMustCompleteBefore(
                    new GetRunbookPrerequisiteOptions() { RunbookId = runbookId }))
                .Items
            };

            return PartialView("_ViewModal", model);
        }

        [UnitOfWork(false)]
        public async Task<ActionResult> TargetContainersModal(int directoryId)
        {
            // Looks up the directory's name on the targets side, then turns it into a
            // distinguished name for the picker.
            var dnd = await _directoriesAppService.GetDirectoryName(
                new GetDirectoryNameRequest { DirectoryId = directoryId }, DirectoryDirectionType.Targets);
            var dn = dnd.ToDistinguishedName();

            // Asks for the containers with their assigned target groups, keeping only active
            // target groups.
            var containers = await _syncTargetContainerAppService.GetSyncContainers(
                new GetSyncContainersRequest
                {
                    DirectoryId = directoryId, IncludeAssignedTargetGroups = true, OnlyActiveTargetGroups = true
                });

            var viewModel = new TargetContainersModel();
            
            // The containers and the directory's distinguished name go into the view model
            // together, and the picker view reads them from it.
            viewModel.SetContainersJson(containers.Items, dn);
            
            return PartialView("_TargetContainersPickerWithDistinguisedName", viewModel);
        }
        
        /// <summary>
        /// Only callers holding the DownloadRunbookFiles special permission in the Core area may
        /// reach this action.
        /// </summary>
        [PspAuthorize(PermissionArea.Core, PermissionSpecialAction.DownloadRunbookFiles)]
        [UnitOfWork(false)]
        public async Task<IActionResult> DownloadFile(Guid runbookId, RunbookFileDownloadType fileToDownload)
        {
            // TenantId.Value throws InvalidOperationException when the session has no tenant, so
            // this action needs a tenant user.
            var fileInformationDto =
                await _runbookFileDownloadAppService.DownloadRunbookFile(runbookId, fileToDownload,
                    AbpSession.TenantId.Value);

            // A null result becomes an HTTP 204 with an empty body, not an error.
            if (fileInformationDto == null) return NoContent();
            
            // Sends the bytes as a generic binary stream. Because a file name is given, the
            // response is marked as an attachment to be saved.
            return File(fileInformationDto.Content, "application/octet-stream", fileInformationDto.FileName);

        }
    }
}
