/*
 * Pairs one directory edit DTO with a view-only flag, with no defaults or logic.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.DirectoriesConfig
{
    public class GoogleDirectoryViewModel
    {
        public GoogleDirectoryEditViewDto Directory { get; set; }
        public bool IsViewOnly { get; set; }
    }
}
