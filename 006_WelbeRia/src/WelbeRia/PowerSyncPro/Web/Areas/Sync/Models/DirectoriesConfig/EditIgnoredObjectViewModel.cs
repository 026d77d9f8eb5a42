/*
 * Holds a directory list and one ignored-object DTO; FromDomain is the only method and just stores
 * its argument.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.DirectoriesConfig
{
    public class EditIgnoredObjectViewModel
    {
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<DirectoryDto> Directories { get; set; } = new();
        public DirectoryIgnoredObjectDto IgnoredObject { get; set; }
        public void FromDomain(DirectoryIgnoredObjectDto ignoredObject)
        {
            // Stores the reference as given, so a null argument leaves IgnoredObject null.
            IgnoredObject = ignoredObject;
        }
    }
}
