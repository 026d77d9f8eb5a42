/*
 * Serves the log viewer page, a CSV download of the logs and a partial view with details of one
 * synchronised object. The services it uses are handed in through the constructor and kept in
 * readonly fields, and the controller keeps no other state between requests. Index loads lookup
 * lists from several services into a LoggingViewModel, and GetJobTypeString turns the numeric job
 * type from the query string into a name. DownloadCsv passes its filter request on to the logging
 * service and returns the text as a file. GetObjectDetail resolves the source and target ids to
 * Guids, shows the source object if it resolved, otherwise the target, and otherwise throws.
 */
using System;
using System.Linq.Dynamic.Core;
using System.Text;
using System.Threading.Tasks;
using Abp.Application.Editions;
using Abp.Application.Features;
using Abp.Application.Services.Dto;
using Abp.Domain.Uow;
using Abp.Extensions;
using Abp.Notifications;
using Abp.Timing.Timezone;
using Abp.UI;
using WelbeRia.PowerSyncPro.Authorization.Users;
using WelbeRia.PowerSyncPro.Authorization.Users.Profile;
using WelbeRia.PowerSyncPro.Authorization.Users.Profile.Dto;
using WelbeRia.PowerSyncPro.Common;
using WelbeRia.PowerSyncPro.Common.Dto;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Editions.Dto;
using WelbeRia.PowerSyncPro.Editions;
using WelbeRia.PowerSyncPro.Enums;
using WelbeRia.PowerSyncPro.ExclusionConfig;
using WelbeRia.PowerSyncPro.ExclusionConfig.Dto;
using WelbeRia.PowerSyncPro.Features;
using WelbeRia.PowerSyncPro.IntegrationServices;
using WelbeRia.PowerSyncPro.Jobs;
using WelbeRia.PowerSyncPro.Logging;
using WelbeRia.PowerSyncPro.Logging.Dtos;
using WelbeRia.PowerSyncPro.MultiTenancy;
using WelbeRia.PowerSyncPro.Notifications;
using WelbeRia.PowerSyncPro.PerfCounters;
using WelbeRia.PowerSyncPro.PluginConfig;
using WelbeRia.PowerSyncPro.PluginConfig.Dto;
using WelbeRia.PowerSyncPro.Security;
using WelbeRia.PowerSyncPro.SingleObjectReport;
using WelbeRia.PowerSyncPro.SingleObjectReport.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using WelbeRia.PowerSyncPro.SyncStatistics;
using WelbeRia.PowerSyncPro.Web.Areas.Licensing.Models;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Configuration;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.ContentManager;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.EmailTesting;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.ExclusionConfig;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.FieldMapping;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Logging;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Notifications;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.PasswordHashConfig;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.PasswordSynchronization;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.PluginConfig;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.ReportingDefaults;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.ScheduledJobs;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Security;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SerciveConfiguration;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SidHistoryConfig;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SingleObjectReport;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SyncProfile;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Version;
using WelbeRia.PowerSyncPro.Web.Models.SingleObjectReport;
using WelbeRia.PowerSyncPro.Web.SignalR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using IWebHostEnvironment = Microsoft.AspNetCore.Hosting.IWebHostEnvironment;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    /// <summary>
    /// The Area attribute means this controller is only reached through routes whose area value is
    /// "sync".
    /// </summary>
    [Area("sync")]
    public class LoggingController : PowerSyncProControllerBase
    {
        /// <summary>
        /// These five services are the only dependencies, and each action reads from them without
        /// changing the fields.
        /// </summary>
        private readonly IDirectoriesAppService _directoriesAppService;
        private readonly ISyncProfilesAppService _syncProfileAppService;
        private readonly ILoggingAppService _loggingAppService;
        private readonly ITenantSettingsAppService _tenantSettingsAppService;
        private readonly ISingleObjectReportAppService _singleObjectReportAppService;

        public LoggingController(IDirectoriesAppService directoriesAppService
            , ISyncProfilesAppService syncProfileAppService
            , ILoggingAppService loggingAppService
            , ITenantSettingsAppService tenantSettingsAppService
            , ISingleObjectReportAppService singleObjectReportAppService
            )
        {
            _directoriesAppService = directoriesAppService;
            _syncProfileAppService = syncProfileAppService;
            _loggingAppService = loggingAppService;
            _tenantSettingsAppService = tenantSettingsAppService;
            _singleObjectReportAppService = singleObjectReportAppService;
        }

        /// <summary>
        /// In ABP the boolean argument of UnitOfWork sets whether it is transactional, so this
        /// read-only page runs without a transaction.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index(int? severity, int? jobId, int? sourceDirectoryId, int? targetDirectoryId, int? jobType)
        {
            // The awaits in this initializer run one after another, not in parallel.
            // MaxResultCount is int.MaxValue so that one page holds every directory and sync
            // profile and the dropdowns are complete.
            var model = new LoggingViewModel
            {
                DirectoryList = (await _directoriesAppService.GetAll(new GetDirectoriesRequest
                {
                    MaxResultCount = int.MaxValue
                })).Items,
                SyncProfileList = (await _syncProfileAppService.GetAll(new GetSyncProfilesRequest
                {
                    MaxResultCount = int.MaxValue
                })).Items,
                JobTypeList = (await _loggingAppService.GetJobTypes()).Items,
                SeverityList = (await _loggingAppService.GetSeverities()).Items,
                Severity = severity,
                JobId = jobId,
                AllowWholeObjectSyncWhenSchemasAreDifferent = await _tenantSettingsAppService.IsUsingPreviewFeatures(),
                JobType = GetJobTypeString(jobType),
                SourceDirectoryId = sourceDirectoryId,
                TargetDirectoryId = targetDirectoryId
            };
            return View(model);
        }

        /// <summary>
        /// Casting an int to an enum never throws. So any number that matches none of the listed
        /// cases, such as an undefined value, falls to default and returns null, just as a missing
        /// value does, and the page then shows no job type filter.
        /// </summary>
        private string GetJobTypeString(int? type)
        {
            if (!type.HasValue)
            {
                return null;
            }

            var result = (JobType)type.Value;

            switch (result)
            {
                case JobType.RefreshSchemaJob:
                    return "RefreshSchemaJob";

                case JobType.ImportContainersJob:
                    return "ImportContainersJob";

                case JobType.ImportObjectJob:
                    return "ImportObjectJob";

                case JobType.SyncJob:
                    return "SyncJob";

                case JobType.ExportJob:
                    return "ExportJob";

                case JobType.PasswordSyncJob:
                    return "PasswordSyncJob";

                case JobType.SidHistorySyncJob:
                    return "SidHistorySyncJob";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses a non-transactional unit of work, like Index. The request takes the same filter
        /// shape that the page uses, so the export follows the filters the user chose.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> DownloadCsv(GetLogsRequest request)
        {
            var csv = await _loggingAppService.ExportToCsv(request);

            // Encoding.UTF8.GetBytes writes no byte-order mark, so the file holds only the encoded
            // text.
            var csvBytes = Encoding.UTF8.GetBytes(csv);
            var csvType = "text/csv";
            var csvName = "PSP Logs.csv";

            // File with a download name sends the bytes as an attachment called "PSP Logs.csv"
            // with the text/csv content type.
            return File(csvBytes, csvType, csvName);
        }

        /// <summary>
        /// Every parameter is optional. An object counts as given only when both its id string and
        /// its directory id are present.
        /// </summary>
        public async Task<ActionResult> GetObjectDetail(string sourceObjectId = null, int? sourceDirectoryId = null, string targetObjectId = null, int? targetDirectoryId = null)
        {
            // Stays false on the source path and is set true only when the target object is the
            // one shown.
            bool forceResyncObject = false;

            // Guid.Empty stands for "not resolved" throughout this method. For example, if
            // sourceObjectId is given but sourceDirectoryId is null, the service is not called and
            // sourceId is Guid.Empty.
            Guid sourceId = sourceObjectId == null || sourceDirectoryId == null ? Guid.Empty : _loggingAppService.GetObjectIdFromString(sourceObjectId, sourceDirectoryId.Value);
            Guid targetId = targetObjectId == null || targetDirectoryId == null ? Guid.Empty : _loggingAppService.GetObjectIdFromString(targetObjectId, targetDirectoryId.Value);

            // The source object wins: if both ids resolve, only the source branch runs, and the
            // target is used only to fill the directory name and the new-object flag.
            if (sourceId != Guid.Empty)
            {
                // The name is looked up whenever targetDirectoryId is present, even if the target
                // object did not resolve. With no directory id it is an empty string.
                string targetManagementDirectoryName = targetDirectoryId == null ? string.Empty : _loggingAppService.GetDirectoryName(targetDirectoryId.Value);

                var sourceModel = new SingleObjectReportDetailViewModel();
                var result = await _singleObjectReportAppService.Get(new EntityDto<Guid>
                {
                    Id = sourceId
                });

                sourceModel.CurrentRecord = result;
                sourceModel.ScheduleResync = forceResyncObject;
                sourceModel.ReferenceObjectId = sourceId;
                sourceModel.TargetManagementDirectoryName = targetManagementDirectoryName;
                // True when no target object was resolved, so the view can show that syncing the
                // source would create a new object in the target.
                sourceModel.ResultsInNewTargetObject = targetId == Guid.Empty;

                return View("~/Views/SingleObjectReport/_DetailView.cshtml", sourceModel);
            }
            else if (targetId != Guid.Empty)
            {
                forceResyncObject = true;

                var targetModel = new SingleObjectReportDetailViewModel();
                // The raw sourceObjectId string is passed as the second argument, not the resolved
                // Guid, so it is sent even if sourceDirectoryId was missing. It is null only when
                // no source string was given.
                var result = await _singleObjectReportAppService.Get(new EntityDto<Guid>
                {
                    Id = targetId
                }, sourceObjectId == null ? null : new EntityDto<string>
                {
                    Id = sourceObjectId
                });

                targetModel.CurrentRecord = result;
                targetModel.ScheduleResync = forceResyncObject;
                targetModel.ReferenceObjectId = targetId;

                return View("~/Views/SingleObjectReport/_DetailView.cshtml", targetModel);
            }

            // Reached when neither id resolves, for example when all parameters are null. ABP
            // shows the message of a UserFriendlyException to the user.
            throw new UserFriendlyException("Selected object no longer exist.");
        }
    }
}
