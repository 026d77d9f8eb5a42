using System;

namespace WelbeRia.PowerSyncPro.Web.Models.ImportExportConfiguration
{
    public class ImportExportConfigViewModel
    {
        public ImportExportConfigViewModel()
        {

        }

        public String Version
        {
            get
            {
                // Fixed literal; the reported version changes only when this line is edited.
                return "3.0.0.0";
            }   
        }
        /// <summary>The options the export was made with, stored in the export.</summary>

        public string GetOptionsAsString()
        {
            return $"Version={Version}";
        }
    }
}
