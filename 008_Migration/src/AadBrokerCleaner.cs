/*
 * Clears Azure AD broker plugin package data for every local user profile: OnEvent walks each
 * directory under C:\Users, looks in its AppData\Local\Packages folder, and passes each folder
 * whose name starts with Microsoft.AAD.BrokerPlugin to FileSystemHelpers.TryDeleteDirectory after
 * logging its path.
 */
using System.IO;

namespace Migration
{
    internal class AadBrokerCleaner : IEventSink2
    {
        public AadBrokerCleaner()
        {
        }

        public void OnEvent(ILoggingContext logger)
        {
            string[] userDirectories = Directory.GetDirectories("C:\\Users");
            string[] users = userDirectories;
            for (int userIndex = 0; userIndex < users.Length; userIndex++)
            {
                string userDirectory = users[userIndex];
                string packagesPath = Path.Combine(userDirectory, "AppData\\Local\\Packages\\");
                // Profiles without a Packages folder are skipped, since GetDirectories throws on a
                // missing path and would end the whole scan.
                if (Directory.Exists(packagesPath))
                {
                    string[] brokerDirectories = Directory.GetDirectories(packagesPath, "Microsoft.AAD.BrokerPlugin*");
                    for (int brokerIndex = 0; brokerIndex < brokerDirectories.Length; brokerIndex++)
                    {
                        string brokerDirectory = brokerDirectories[brokerIndex];
                        logger.ReportInfo("Clearing AAD Broker from {0}", new object[1] { brokerDirectory });
                        FileSystemHelpers.TryDeleteDirectory(brokerDirectory);
                    }
                }
            }
        }
    }
}
