/*
 * Holds two independent directory collections: Directorys starts null, while SourceDirectories
 * starts as an empty list.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs
{
    public class ImportObjectsJobsViewModel
    {
        public IReadOnlyList<DirectoryDto> Directorys { get; set; }
        public List<DirectoryDto> SourceDirectories { get; set; } = new();
    }
}
