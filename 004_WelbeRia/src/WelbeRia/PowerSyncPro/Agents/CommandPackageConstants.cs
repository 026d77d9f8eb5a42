/*
 * Holds the name of the script file a command package runs.
 */
namespace WelbeRia.PowerSyncPro.Agents;

public class CommandPackageConstants
{
	public const string CommandLineFileToRun = "cmdline.cmd";
}
