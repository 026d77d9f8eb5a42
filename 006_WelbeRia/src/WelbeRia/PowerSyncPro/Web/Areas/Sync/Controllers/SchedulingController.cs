/*
 * Renders the sync area's scheduling page. Index asks the schedule service for the current
 * schedule and the start-time service for the selectable start times, then reads a registry
 * setting to decide whether users may set up schedules. It places all three in one view model and
 * returns the action's default view. The controller keeps no state of its own beyond the three
 * injected services.
 */
using System.Threading.Tasks;
using Abp.Application.Features;
using Abp.Collections.Extensions;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.RegistrySettings;
using WelbeRia.PowerSyncPro.Scheduling;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Scheduling;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class SchedulingController : PowerSyncProControllerBase
    {
        private readonly IScheduleAppService _scheduleAppService;
        private readonly IStartTimeOptionAppService _startTimeOptionAppService;
        private readonly IRegistrySettings _registrySettings;

        public SchedulingController(IScheduleAppService scheduleAppService,
            IStartTimeOptionAppService startTimeOptionAppService,
            IRegistrySettings registrySettings)
        {
            _scheduleAppService = scheduleAppService;
            _startTimeOptionAppService = startTimeOptionAppService;
            _registrySettings = registrySettings;
        }

        /// <summary>
        /// Turns off ABP's automatic unit of work for this read-only page.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            var schedule = new ScheduleViewModel();
            var schedules = await _scheduleAppService.GetSchedule();
            schedule.Schedule = schedules;
            schedule.StartTimeOptions = _startTimeOptionAppService.GetStartTimeOptions().Items;
            // Only a setting value of true blocks schedule setup; false, or any other value that
            // is not true, leaves setup allowed.
            schedule.AllowUserToSetupSchedules = _registrySettings.Get(AppFeatures.DisableEventLogScheduling).Bool != true;
            return View(schedule);
        }
    }
}
