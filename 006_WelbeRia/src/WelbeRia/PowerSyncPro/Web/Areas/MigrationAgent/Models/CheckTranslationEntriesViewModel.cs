/*
 * Holds a title, a parent page name and a read-only directory collection, all null until assigned.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class CheckTranslationEntriesViewModel
    {
        public string Title { get; set; }

        public IReadOnlyCollection<DirectoryDto> Directories { get; set; }
        public string ParentPageName { get; set; }
    }
}
