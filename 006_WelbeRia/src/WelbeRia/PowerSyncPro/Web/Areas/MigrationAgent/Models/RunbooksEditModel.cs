using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class RunbooksEditModel
    {
        public IReadOnlyList<DirectoryDto> Directorys { get; set; }

        public CreateOrEditRunbookDto Runbook { get; set; }

        public IReadOnlyList<PrerequisiteRunbookDto> PrerequisiteRunbooks { get; set; }

    }
}
