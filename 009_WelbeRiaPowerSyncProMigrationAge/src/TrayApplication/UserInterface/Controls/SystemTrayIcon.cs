/*
 * Builds the notification-area icon and its context menu, and turns menu clicks into events for
 * other code to handle. HandleFlag shows or hides the agent actions according to
 * TrayApplicationStatus flags. Build must run before ShowBalloon, HandleFlag or Dispose, since
 * they use objects that Build creates. The Check Runbooks, Migrate Now and Register items are the
 * only items whose visibility changes after Build.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.Properties;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.UserInterface.Controls
{
    public class SystemTrayIcon : IDisposable
    {
        private ContextMenuStrip _trayMenu;
        private NotifyIcon _trayIcon;
        private ToolStripLabel _header;

        private ToolStripMenuItem _checkRunbooksItem;
        private ToolStripMenuItem _migrateNowItem;

        private ToolStripMenuItem _aboutItem;
        private ToolStripMenuItem _exitItem;
        private ToolStripSeparator _separator;

        /// <summary>
        /// These three items are assigned in Build and stay null before it runs.
        /// </summary>
        public ToolStripMenuItem CheckRunbooksItem { get; private set; }
        public ToolStripMenuItem MigrateNowItem { get; private set; }
        public ToolStripMenuItem ForceRegisterItem { get; private set; }

        public event EventHandler? Exit_Requested;
        public event EventHandler? About_Requested;
        public event EventHandler? Refresh_Requested;
        public event EventHandler? Register_Requested;
        public event EventHandler? MigrateNow_Requested;

        public void Build()
        {
            _trayMenu = new ContextMenuStrip();

            Image iconImage = Image.FromStream(new System.IO.MemoryStream(Resources.powersyncpro_logo));

            // The logo is redrawn into a 168x30 bitmap, and ImageScaling None keeps the menu from
            // rescaling it again.
            _header = new ToolStripLabel
            {
                Image = ScaleImage(iconImage, 168, 30),
                ImageAlign = ContentAlignment.MiddleLeft,
                TextImageRelation = TextImageRelation.ImageBeforeText,
                ImageScaling = ToolStripItemImageScaling.None,
                Padding = new Padding(10)
            };

            _trayMenu.Items.Add(_header);
            _trayMenu.AddSeparator();
            // These three items are the ones HandleFlag later shows or hides.
            CheckRunbooksItem = _trayMenu.AddMenuItem("Check Runbooks", Resources.RefreshRunbooks, OnCheckRunbooks, false);
            MigrateNowItem = _trayMenu.AddMenuItem("Migrate Now", Resources.MigrateNow, OnMigrateNow, false);
            ForceRegisterItem = _trayMenu.AddMenuItem("Register Migration Agent", Resources.Register, OnRegister, false);

            // This separator is kept so HandleFlag can hide it when none of the three items above
            // it is visible.
            _separator = _trayMenu.AddSeparator();
            _trayMenu.AddMenuItem("About", Resources.About, OnAbout, true);
            _trayMenu.AddSeparator();
            _trayMenu.AddMenuItem("Exit", Resources.ExitApp, OnExit, true);

            _trayIcon = new NotifyIcon()
            {
                Text = "PowerSyncPro Migration Agent Service",
                Icon = Resources.FavIcon,
                ContextMenuStrip = _trayMenu,
                Visible = true
            };
        }

        /// <summary>
        /// The title, text and icon are set first because ShowBalloonTip reads them at the moment
        /// it is called.
        /// </summary>
        public void ShowBalloon(string title, string text, ToolTipIcon toolTipIcon = ToolTipIcon.None)
        {
            _trayIcon.BalloonTipText = text;
            _trayIcon.BalloonTipTitle = title;
            _trayIcon.BalloonTipIcon = toolTipIcon;
            _trayIcon.ShowBalloonTip(0);
        }

        /// <summary>
        /// WinForms items must be changed on the UI thread, and the monitor events that carry these
        /// flags are raised from Task.Run threads. For example, Waiting yields FetchRunbooks and
        /// ApplicationAvailable: Check Runbooks and the separator are shown, while Migrate Now and
        /// Register are hidden. ApplicationAvailable alone hides all three items and the separator,
        /// and the method never reads that flag itself.
        /// </summary>
        public void HandleFlag(MigrationAgent.TrayApplication.AgentService.Monitor.TrayApplicationStatus status)
        {
            //Flags 
            CheckRunbooksItem.Visible = status.HasFlag(MigrationAgent.TrayApplication.AgentService.Monitor.TrayApplicationStatus.FetchRunbooksAvailable);
            MigrateNowItem.Visible = status.HasFlag(MigrationAgent.TrayApplication.AgentService.Monitor.TrayApplicationStatus.MigrateNowAvailable);
            ForceRegisterItem.Visible = status.HasFlag(MigrationAgent.TrayApplication.AgentService.Monitor.TrayApplicationStatus.NotRegistered);
            _separator.Visible = status.HasFlag(MigrationAgent.TrayApplication.AgentService.Monitor.TrayApplicationStatus.FetchRunbooksAvailable) || status.HasFlag(MigrationAgent.TrayApplication.AgentService.Monitor.TrayApplicationStatus.MigrateNowAvailable) || status.HasFlag(MigrationAgent.TrayApplication.AgentService.Monitor.TrayApplicationStatus.NotRegistered);
        }

        /// <summary>
        /// Stretches the image to exactly width by height, so the original aspect ratio is not
        /// preserved. The returned bitmap belongs to the caller.
        /// </summary>
        private Image ScaleImage(Image originalImage, int width, int height)
        {
            Bitmap resizedImage = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(resizedImage))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(originalImage, 0, 0, width, height);
            }
            return resizedImage;
        }

        /// <summary>
        /// Each click handler checks for subscribers before raising its event, and passes this tray
        /// object as the sender instead of the menu item.
        /// </summary>
        private void OnExit(object? sender, EventArgs e)
        {
            if (Exit_Requested != null)
            {
                Exit_Requested(this, EventArgs.Empty);
            }
        }

        private void OnAbout(object? sender, EventArgs e)
        {
            if (About_Requested != null)
            {
                About_Requested(this, EventArgs.Empty);
            }
        }

        private void OnMigrateNow(object? sender, EventArgs e)
        {
            if (MigrateNow_Requested != null)
            {
                MigrateNow_Requested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The Check Runbooks item raises Refresh_Requested.
        /// </summary>
        private void OnCheckRunbooks(object? sender, EventArgs e)
        {
            if (Refresh_Requested != null)
            {
                Refresh_Requested(this, EventArgs.Empty);
            }
        }

        private void OnRegister(object? sender, EventArgs e)
        {
            if (Register_Requested != null)
            {
                Register_Requested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Disposing the NotifyIcon removes the icon from the notification area.
        /// </summary>
        public void Dispose()
        {
            _trayIcon.Dispose();
        }
    }
}
