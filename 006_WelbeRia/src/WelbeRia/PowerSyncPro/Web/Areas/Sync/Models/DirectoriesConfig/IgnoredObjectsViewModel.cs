/*
 * Holds one list of directories, which starts as an empty list, so it is only null if set to null.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.DirectoriesConfig
{
    public class IgnoredObjectsViewModel
    {
        public List<DirectoryDto> Directories { get; set; } = new();
    }
}
