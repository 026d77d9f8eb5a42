using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.UserInterface.Controls
{
    public static class ContextMenuStripExtensions
    {
        public static ToolStripSeparator AddSeparator(this ContextMenuStrip menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }

        public static ToolStripMenuItem AddMenuItem(this ContextMenuStrip menu, string text, Icon icon, EventHandler onClick, bool visible)
        {
            var item = new ToolStripMenuItem(text, icon.ToBitmap(), onClick) { Visible = visible };
            menu.Items.Add(item);
            return item;
        }
    }
}
