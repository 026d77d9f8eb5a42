/*
 * Holds one schedule DTO, start time options and two flags, with no defaults, so the object
 * references start null and the flags start false.
 */
using WelbeRia.PowerSyncPro.Scheduling.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Scheduling
{
    public class ScheduleViewModel
    {
        public ScheduleDto Schedule { get; set; }

        public IReadOnlyList<StartTimeOptionDto> StartTimeOptions { get; set; }
        public bool IsStagingMode { get; set; }
        public bool AllowUserToSetupSchedules { get; set; }
    }
}
