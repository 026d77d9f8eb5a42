/*
 * Holds two independent directory collections: Directorys starts null, while Sources starts as an
 * empty list.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs
{
    public class RefreshSchemaJobViewModel
    {
        public IReadOnlyList<DirectoryDto> Directorys { get; set; }
        public List<DirectoryDto> Sources { get; set; } = new();
    }
}
