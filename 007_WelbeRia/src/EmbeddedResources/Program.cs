/*
 * Starts the Windows Forms editor and picks its data source from the command line: with
 * --use-mock-data it runs on mock providers, otherwise on a named-pipe channel.
 */
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Mock;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;

namespace EmbeddedResources;

internal static class Program
{
    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        ApplicationSetup.ConfigureApplication();

        // Provide debug option that reads mock data.
        if (args.Contains("--use-mock-data"))
        {
            Application.Run(new DomainEditorForm(new MockDataProvider(), new MockDomainStateChannel(), true));
            return;
        }

        // One channel instance is both the data provider's transport and the form's state channel.
        var channel = new PipeStateChannel();
        Application.Run(new DomainEditorForm(new PipeDataProvider(channel), channel, false));
    }
}
