/*
 * Holds an SMTP domain DTO and two directory collections.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.DirectoriesConfig
{
    public class EditSmtpDomainViewModel
    {
        /// <summary>
        /// Has no initializer, so it is null until set, unlike DirectoryList, which starts as an
        /// empty list.
        /// </summary>
        public IReadOnlyList<DirectoryDto> Directories { get; set; }
        public CreateOrEditSmtpDomainDto SmtpDomain { get; set; }
        public List<DirectoryDto> DirectoryList { get; set; } = new();
    }
}
