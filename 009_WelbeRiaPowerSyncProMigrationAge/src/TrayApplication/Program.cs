using System;
using System.Configuration;
using System.Windows.Forms;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.Configuration;

namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var config = new TrayApplicationConfig
            {
                ServiceName = ConfigurationManager.AppSettings["ServiceName"],
                ServicePollingInterval = int.Parse(ConfigurationManager.AppSettings["ServicePollingInterval"])
            };

            using var context = new TrayApplicationContext(config);
            Application.Run(context);
        }
    }
}
