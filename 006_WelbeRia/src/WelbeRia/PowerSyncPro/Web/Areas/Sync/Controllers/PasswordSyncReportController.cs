/*
 * Backs the password sync report page in the sync area. Index fills a view model with three lists
 * for the page: severities from the logging service, all clients, and the clients of the password
 * profile type. DownloadCsv takes a bound report request and hands it to the report service, which
 * builds the CSV text. It then returns that text as a file download.
 */
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Logging;
using WelbeRia.PowerSyncPro.PasswordSyncing;
using WelbeRia.PowerSyncPro.PasswordSyncing.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.PasswordSyncReport;
using Microsoft.AspNetCore.Mvc;
using System.Text;
using System.Threading.Tasks;


namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class PasswordSyncReportController : PowerSyncProControllerBase
    {
        /// <summary>
        /// Holds the injected agents service. Index makes both of its client queries through it.
        /// </summary>
        private readonly IAgentsAppService _ClientsAppService;
        private readonly ILoggingAppService _loggingAppService;
        private readonly IPasswordSyncReportAppService _passwordSyncReportAppService;

        public PasswordSyncReportController(IAgentsAppService agentsAppService, ILoggingAppService loggingAppService, IPasswordSyncReportAppService passwordSyncReportAppService)
        {
            _ClientsAppService = agentsAppService;
            _loggingAppService = loggingAppService;
            _passwordSyncReportAppService = passwordSyncReportAppService;
        }

        /// <summary>
        /// Non-transactional unit of work. Index awaits its three service calls one after another.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            PasswordSyncReportViewModel model=new PasswordSyncReportViewModel();

            var severityListTask = await _loggingAppService.GetServerityList();
            model.ServerityList.AddRange(severityListTask.Items);

            var clients = await _ClientsAppService.GetClients();
            model.Clients.AddRange(clients);

            // Same agents service, filtered to ClientType.PasswordProfile, so Profiles is a
            // subset-by-type list separate from Clients.
            var profiles = await _ClientsAppService.GetClientByType(Common.Enums.ClientType.PasswordProfile);
            model.Profiles.AddRange(profiles);


            return View(model);
        }

        /// <summary>
        /// The request is filled by MVC model binding from the incoming query or form values.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> DownloadCsv(PasswordSyncReportRequest request)
        {
            var data=await _passwordSyncReportAppService.GenerateCSVData(request);
            // Encoding.UTF8.GetBytes writes no byte-order mark, so the file is plain UTF-8. The
            // download always has the fixed name "PSP Password Logs.csv" and the text/csv content
            // type.
            return File(Encoding.UTF8.GetBytes(data),"text/csv", "PSP Password Logs.csv");
        }
    }
}
