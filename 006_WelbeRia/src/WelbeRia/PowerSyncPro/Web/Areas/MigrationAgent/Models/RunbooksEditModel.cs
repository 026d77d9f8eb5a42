/*
 * Holds directories, one runbook record and prerequisite runbooks, each stored once and exposed
 * again under alias names.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class RunbooksEditModel
    {
        public IReadOnlyList<DirectoryDto> Directorys { get; set; }

        public CreateOrEditRunbookDto Runbook { get; set; }

        public IReadOnlyList<PrerequisiteRunbookDto> PrerequisiteRunbooks { get; set; }

        /// <summary>
        /// DirectoryList and SourceDirectories both read Directorys, but only DirectoryList can
        /// also write it.
        /// </summary>
        public IReadOnlyList<DirectoryDto> DirectoryList { get => Directorys; set => Directorys = value; }

        public IReadOnlyList<DirectoryDto> SourceDirectories => Directorys;

        /// <summary>
        /// RunbookDetails reads and writes Runbook itself, so setting either changes both.
        /// </summary>
        public CreateOrEditRunbookDto RunbookDetails { get => Runbook; set => Runbook = value; }

        /// <summary>
        /// AllPrerequisiteRunbooks writes through to PrerequisiteRunbooks, while
        /// OtherRunbooksAsPrerequisites only reads that list and applies no filtering.
        /// </summary>
        public IReadOnlyList<PrerequisiteRunbookDto> AllPrerequisiteRunbooks { get => PrerequisiteRunbooks; set => PrerequisiteRunbooks = value; }

        public IReadOnlyList<PrerequisiteRunbookDto> OtherRunbooksAsPrerequisites => PrerequisiteRunbooks;
    }
}
