/*
 * Holds directory, runbook and batch lists whose setters are internal, so only code in the same
 * assembly can fill them; all start null.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class RunbookStatusReportViewModel
    {
        public List<DirectoryDto> Directories { get; internal set; }

        public List<RunbookDto> Runbooks { get; internal set; }

        public List<BatchDto> Batches { get; internal set; }
    }
}
