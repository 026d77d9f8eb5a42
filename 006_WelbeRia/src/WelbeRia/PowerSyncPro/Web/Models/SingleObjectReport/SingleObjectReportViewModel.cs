/*
 * Carries the directory list for the single object report page.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;

namespace WelbeRia.PowerSyncPro.Web.Models.SingleObjectReport
{
    public class SingleObjectReportViewModel
    {
        public IReadOnlyCollection<DirectoryDto> Directories { get; set; }
        /// <summary>
        /// Alias of Directories; assigning either name replaces the value seen through both.
        /// </summary>
        public IReadOnlyCollection<DirectoryDto> DirectoriesJson { get => Directories; set => Directories = value; }
    }
}
