/*
 * Pairs a batch record with a view-only flag and derives an element id prefix from the two.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class BatchesTabsViewModel
    {
        public CreateOrEditBatchDto Batch { get; set; }

        public bool IsViewOnly { get; set; }

        /// <summary>
        /// With no batch the prefix is empty, whatever IsViewOnly holds; with a batch, true gives
        /// "view-" and false gives "edit-".
        /// </summary>
        public string IdPrefix => Batch != null
            ? IsViewOnly ? "view-" : "edit-"
            : "";
    }
}
