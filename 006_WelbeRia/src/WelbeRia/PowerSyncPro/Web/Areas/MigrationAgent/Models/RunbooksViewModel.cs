/*
 * Exposes one directory list, stored in Directorys and also reachable through DirectoryList, which
 * reads and writes the same value.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class RunbooksViewModel
    {
        public IReadOnlyList<DirectoryDto> Directorys { get; set; }

        public IReadOnlyList<DirectoryDto> DirectoryList { get => Directorys; set => Directorys = value; }
    }
}
