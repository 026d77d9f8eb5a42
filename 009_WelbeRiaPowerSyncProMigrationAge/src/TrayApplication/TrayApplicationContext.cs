using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.AgentService.Monitor;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.AgentService.ServiceControl;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.Configuration;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.Properties;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.UserInterface.Controls;

namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication
{
    /// <summary>
    /// Joins the tray icon, the service monitors and the service controller for the life of the application.
    /// </summary>
    public class TrayApplicationContext : ApplicationContext
    {
        private const string BalloonTitle = "Migration Agent";

        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;
        private readonly SystemTrayIcon _trayIcon = new SystemTrayIcon();
        private readonly MigrationAgentServiceMonitor _serviceMonitor;
        private readonly MigrationAgentMonitoringEventSink _eventSink;
        private readonly IMigrationAgentServiceController _serviceController;
        private readonly SynchronizationContext _uiContext;

        public TrayApplicationContext(TrayApplicationConfig config)
        {
            _loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
            _logger = _loggerFactory.CreateLogger<TrayApplicationContext>();

            _trayIcon.Build();
            // The monitors raise their events on pool threads; the menu and the icon are changed on this (the UI) thread.
            _uiContext = new WindowsFormsSynchronizationContext();

            _serviceMonitor = new MigrationAgentServiceMonitor(config, _loggerFactory);
            _eventSink = new MigrationAgentMonitoringEventSink(_serviceMonitor, new MigrationAgentServiceStatusMonitor(config), _loggerFactory.CreateLogger<MigrationAgentMonitoringEventSink>());
            _serviceController = new MigrationAgentServiceController(config);

            _trayIcon.Refresh_Requested += (s, e) => SendCommand(_serviceController.CheckRunbooks);
            _trayIcon.MigrateNow_Requested += (s, e) => SendCommand(_serviceController.StartMigration);
            _trayIcon.Register_Requested += (s, e) => SendCommand(_serviceController.Register);
            _trayIcon.About_Requested += (s, e) => MessageBox.Show(Resources.Description, "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
            _trayIcon.Exit_Requested += (s, e) => ExitThread();

            _eventSink.MonitoringStatus_Updated += (s, e) => OnUiThread(() => _trayIcon.HandleFlag(e.TrayApplicationStatus));
            _eventSink.MonitoringStatus_Information += (s, e) => ShowBalloon(e, ToolTipIcon.Info);
            _eventSink.MonitoringStatus_Error += (s, e) => ShowBalloon(e.Message, ToolTipIcon.Error);
            _eventSink.StartMonitoring();
        }

        private void OnUiThread(Action action)
        {
            _uiContext.Post(_ => action(), null);
        }

        private void ShowBalloon(string text, ToolTipIcon icon)
        {
            _logger.LogInformation("{Icon}: {Text}", icon, text);
            OnUiThread(() => _trayIcon.ShowBalloon(BalloonTitle, text, icon));
        }

        private void SendCommand(Action command)
        {
            try
            {
                command();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Command to the Migration Agent failed");
                ShowBalloon(ex.Message, ToolTipIcon.Error);
            }
        }

        protected override void ExitThreadCore()
        {
            _serviceMonitor.StopMonitoring();
            _trayIcon.Dispose();
            base.ExitThreadCore();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loggerFactory.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
