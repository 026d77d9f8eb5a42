/*
 * Holds directory and time zone lists for a view; two lists start as empty lists, while
 * TimezoneTypes stays null until assigned.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class BatchesViewModel
    {
        public List<DirectoryDto> Directories { get; set; } = new();
        public IReadOnlyList<TimezoneTypeDto> TimezoneTypes { get; set; }
        public List<TimezoneTypeDto> Timezones { get; set; } = new();
    }
}
