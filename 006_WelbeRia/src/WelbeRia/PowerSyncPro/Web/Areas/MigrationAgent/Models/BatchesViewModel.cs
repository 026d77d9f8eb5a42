using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class BatchesViewModel
    {
        public IReadOnlyList<DirectoryDto> Directories { get; set; }
        public IReadOnlyList<TimezoneTypeDto> TimezoneTypes { get; set; }
    }
}
