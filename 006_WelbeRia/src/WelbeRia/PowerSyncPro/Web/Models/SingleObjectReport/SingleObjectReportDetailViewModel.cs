/*
 * Holds one object report plus view flags and identifiers for the report detail view. Several
 * properties have no storage of their own: CurrentRecord and ObjectReport read and write Report,
 * ShowAsTarget maps to IsTargetView, and SelectedId maps to SelectedObjectId.
 */
using System;
using WelbeRia.PowerSyncPro.SingleObjectReport.Dto;

namespace WelbeRia.PowerSyncPro.Web.Models.SingleObjectReport
{
    public class SingleObjectReportDetailViewModel
    {
        public ObjectReportDto Report { get; set; }
        
        public bool IsTargetView { get; set; }
        
        public Guid SelectedObjectId { get; set; }

        public bool AllowEmptyDirectoryOption { get; set; }
        
        public string SelectedDirectoryName { get; set; }
        /// <summary>
        /// Setting any alias changes every name that shares its backing property.
        /// </summary>
        public ObjectReportDto CurrentRecord { get => Report; set => Report = value; }

        public ObjectReportDto ObjectReport { get => Report; set => Report = value; }

        public bool ShowAsTarget { get => IsTargetView; set => IsTargetView = value; }

        public Guid SelectedId { get => SelectedObjectId; set => SelectedObjectId = value; }

        public bool ScheduleResync { get; set; }

        public Guid ReferenceObjectId { get; set; }

        public string TargetManagementDirectoryName { get; set; }

        public bool ResultsInNewTargetObject { get; set; }
    }
}
