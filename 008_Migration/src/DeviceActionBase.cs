using System.Management;

namespace Migration;

/// <summary>
/// Device actions of the domain-join phase: renames the computer (Win32_ComputerSystem.Rename; the new
/// name applies after the restart that follows the join).
/// </summary>
public class DeviceActionBase
{
    public void Rename(string newName, ILoggingContext logger)
    {
        if (string.IsNullOrWhiteSpace(newName) || string.Equals(newName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        if (!OperatingSystem.IsWindows())
        {
            logger.LogWarning("Renaming the computer to {0} is not supported on this system", newName);
            return;
        }

        using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
        foreach (ManagementObject computer in searcher.Get())
        {
            var result = computer.InvokeMethod("Rename", [newName, null, null]);
            var code = Convert.ToUInt32(result);
            if (code == 0)
            {
                logger.ReportInfo("Renamed the computer to {0}", newName);
            }
            else
            {
                logger.LogError("Could not rename the computer to {0}, error code {1}", newName, code);
            }
        }
    }
}
