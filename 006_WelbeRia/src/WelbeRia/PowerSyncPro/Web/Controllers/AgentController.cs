/*
 * Exposes the HTTP endpoints that agents post JSON messages to. Each POST action binds the request
 * body into a RegisterAgentDto or an AgentMessage. It then awaits one call on one of three
 * injected application services and answers 200, with the service result or an empty body.
 * Registration calls go to the agent register service, user profile data goes to the report
 * service, and runbook, translation, log and domain join calls go to the migration agent service.
 * Beyond those services the controller holds only two fixed flags, so no action depends on another
 * having run first.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.MigrationAgent;
using WelbeRia.PowerSyncPro.UserProfileReport;

namespace WelbeRia.PowerSyncPro.Web.Controllers
{
    /// <summary>
    /// Antiforgery validation is skipped for every action, so the POST endpoints accept JSON bodies
    /// from callers that never loaded a page carrying a token.
    /// </summary>
    [IgnoreAntiforgeryToken]
    public class AgentController : PowerSyncProControllerBase
    {
        private readonly IAgentRegisterAppService _agentRegisterAppService;
        private readonly IMigrationAgentAppService _migrationAgentAppService;
        private readonly IUserProfileReportAppService _userProfileReportAppService;
        /// <summary>
        /// Fixed at true and read only by the CanShowWithNoTenant override.
        /// </summary>
        private readonly bool _canShowWithNoTenant = true;

        public AgentController
        (
            IAgentRegisterAppService agentRegisterAppService,
            IMigrationAgentAppService migrationAgentAppService,
            IUserProfileReportAppService userProfileReportAppService
        )
        {
            _agentRegisterAppService = agentRegisterAppService;
            _migrationAgentAppService = migrationAgentAppService;
            _userProfileReportAppService = userProfileReportAppService;
        }

        /// <summary>
        /// Reports true to the base class, so this controller counts as usable without a tenant;
        /// editing the field changes that answer.
        /// </summary>
        protected override bool CanShowWithNoTenant { get { return _canShowWithNoTenant; } }

        protected override bool HideAlert
        {
            get
            {
                // Hard-coded true, with no field or setting behind it.
                return true;
            }
        }

        [HttpGet]        
        public IActionResult Index()
        {
            return View();
        }

        [HttpPost]
        [Abp.Web.Models.DontWrapResult]
        public async Task<IActionResult> Register([FromBody] RegisterAgentDto request)
        {
            var retVal = await _agentRegisterAppService.Register(request);
            // Ok serializes whatever the service returns with status 200, a null result included.
            return Ok(retVal);
        }

        [HttpPost]
        [Abp.Web.Models.DontWrapResult]
        public async Task<IActionResult> Deregister([FromBody] AgentMessage request)
        {
            var retVal = await _agentRegisterAppService.Deregister(request);
            return Ok(retVal);
        }

        [HttpPost]
        [Abp.Web.Models.DontWrapResult]
        public async Task<IActionResult> UpdateRegisteredDomain([FromBody] AgentMessage request)
        {
            var retVal = await _agentRegisterAppService.UpdateRegisteredDomain(request);
            return Ok(retVal);
        }

        [HttpPost]
        [Abp.Web.Models.DontWrapResult]
        public async Task<IActionResult> Runbooks([FromBody] AgentMessage request)
        {
            var retVal = await _migrationAgentAppService.ProcessRunbooks(request);
            return Ok(retVal);
        }

        [HttpPost]
        [Abp.Web.Models.DontWrapResult]
        public async Task<IActionResult> UserProfiles([FromBody] AgentMessage request)
        {
            // The service returns nothing, so the caller gets an empty 200 once processing
            // completes; an exception thrown by the service skips the Ok.
            await _userProfileReportAppService.ProcessUserProfilesAsync(request);
            return Ok();
        }

        [HttpPost]
        [Abp.Web.Models.DontWrapResult]
        public async Task<IActionResult> TranslationTable([FromBody] AgentMessage request)
        {
            var retVal = await _migrationAgentAppService.GetDomainTranslationTable(request);
            return Ok(retVal);
        }

        [HttpPost]
        [Abp.Web.Models.DontWrapResult]
        public async Task<IActionResult> UpnTranslationTable([FromBody] AgentMessage request)
        {
            var retVal = await _migrationAgentAppService.GetUpnTranslationTable(request);
            return Ok(retVal);
        }

        [HttpPost]
        [Abp.Web.Models.DontWrapResult]
        public async Task<IActionResult> UpdateRunbookProgress([FromBody] AgentMessage request)
        {
            // Same pattern as UserProfiles: an empty 200 only after the awaited update finishes.
            await _migrationAgentAppService.UpdateRunbookProgress(request);
            return Ok();
        }

        [HttpPost]
        [Abp.Web.Models.DontWrapResult]
        public async Task<IActionResult> LogEntries([FromBody] AgentMessage request)
        {
            // Answers with an empty 200 after the awaited log translation finishes.
            await _migrationAgentAppService.TranslateLogEntries(request);
            return Ok();
        }

        [HttpPost]
        [Abp.Web.Models.DontWrapResult]
        public async Task<IActionResult> OfflineDomainJoin([FromBody] AgentMessage request)
        {
            var retVal = await _migrationAgentAppService.OfflineDomainJoin(request);
            return Ok(retVal);
        }

        [HttpPost]
        [Abp.Web.Models.DontWrapResult]
        public async Task<IActionResult> TranslateUsersForMigration([FromBody] AgentMessage request)
        {
            var retVal = await _migrationAgentAppService.TranslateUsersForMigration(request);
            return Ok(retVal);
        }
    }
}
