/*
 * Pairs one directory edit DTO with a view-only flag; neither property has a default, so Directory
 * starts null.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.DirectoriesConfig
{
    public class AzureActiveDirectoryViewModel
    {
        public AzureActiveDirectoryEditViewDto Directory { get; set; }
        public bool IsViewOnly { get; set; }
    }
}
