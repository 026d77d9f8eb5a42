/*
 * Holds lookup lists for directories, sync profiles, severities and job types, plus filter values.
 * Each property ending in List is an alias over one of the first four lists, so both names share
 * one stored value.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Logging.Dtos;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Logging
{
    public class LoggingViewModel
    {
        public IReadOnlyList<DirectoryDto> Directories { get; set; }

        public IReadOnlyList<SyncProfileDto> SyncProfiles { get; set; }

        public IReadOnlyList<ServerityDto> Serverities { get; set; }

        public IReadOnlyList<JobTypeDto> JobTypes { get; set; }

        /// <summary>
        /// Nullable, so an unset value stays distinct from zero.
        /// </summary>
        public int? Severity { get; set; }

        public int? JobId { get; set; }
        public bool LogInfoMessages { get; set; }
        /// <summary>
        /// Nullable like Severity and JobId, so null means that no value was set.
        /// </summary>
        public int? SourceDirectoryId { get; set; }
        public int? TargetDirectoryId { get; set; }
        public string JobType { get; set; }
        /// <summary>
        /// Writing DirectoryList replaces Directories and the reverse, because only one list is
        /// stored.
        /// </summary>
        public IReadOnlyList<DirectoryDto> DirectoryList { get => Directories; set => Directories = value; }

        public IReadOnlyList<SyncProfileDto> SyncProfileList { get => SyncProfiles; set => SyncProfiles = value; }

        public IReadOnlyList<JobTypeDto> JobTypeList { get => JobTypes; set => JobTypes = value; }

        /// <summary>
        /// Aliases Serverities, which keeps the spelling as it stands.
        /// </summary>
        public IReadOnlyList<ServerityDto> SeverityList { get => Serverities; set => Serverities = value; }

        public bool AllowWholeObjectSyncWhenSchemasAreDifferent { get; set; }
    }
}
