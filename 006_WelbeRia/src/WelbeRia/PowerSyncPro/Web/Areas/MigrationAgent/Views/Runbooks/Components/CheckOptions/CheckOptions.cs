/*
 * Describes a group of check options and its entries: the group carries a read-only flag, a size,
 * a label and its option list, and each option a name, label, checked state and icon. Several
 * properties are aliases that read and write another property's stored value rather than holding
 * their own.
 */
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
        /// <summary>
        /// IsView, ColSize and Items each forward to IsReadOnly, RowSize and Options, so either
        /// name of a pair sees the same value; Options starts null.
        /// </summary>
        public bool IsView { get => IsReadOnly; set => IsReadOnly = value; }

        public int ColSize { get => RowSize; set => RowSize = value; }

        public List<CheckOptionViewModal> Items { get => Options; set => Options = value; }
    }

    public class CheckOptionViewModal
    {
        public CheckOptionViewModal()
        {
        }

        public string Name { get; set; }

        public string Label { get; set; }

        public bool Checked { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Text and InitialValue forward to Label and Checked, so setting InitialValue changes the
        /// current Checked state too.
        /// </summary>
        public string Text { get => Label; set => Label = value; }

        public bool InitialValue { get => Checked; set => Checked = value; }
    }
}
