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
    }
}
