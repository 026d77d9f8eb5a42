using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.DirectoriesConfig
{
    public class EditIgnoredObjectViewModel
    {
        public IReadOnlyList<DirectoryDto> Directories { get; set; }
        public DirectoryIgnoredObjectDto IgnoredObject { get; set; }
    }
}
