/*
 * Pairs one batch record with a directory list that starts as an empty list rather than null.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class EditBatchViewModel
    {
        public CreateOrEditBatchDto Batch { get; set; }
        public List<DirectoryDto> Directories { get; set; } = new();
    }
}
