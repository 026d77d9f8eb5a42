using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Views.Runbooks.Components.CheckOptions
{
    public class CheckOptionsViewModal
    {
        public CheckOptionsViewModal()
        {
        }

        public bool IsReadOnly { get; set; }

        public int RowSize { get; set; }

        public string Label { get; set; }

        public List<CheckOptionViewModal> Options { get; set; }
    }

    public class CheckOptionViewModal
    {
        public CheckOptionViewModal()
        {
        }

        public string Name { get; set; }

        public string Label { get; set; }

        public bool Checked { get; set; }
    }
}
