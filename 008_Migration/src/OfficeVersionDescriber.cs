using Microsoft.Win32;

namespace Migration;

/// <summary>
/// The version key of the installed Office (such as 16.0), under which Office keeps its user settings
/// (HKU\&lt;sid&gt;\Software\Microsoft\Office\&lt;version&gt;).
/// </summary>
internal class OfficeVersionDescriber : IDescriber
{
    public string Describe(ILoggingContext context)
    {
        try
        {
            using var office = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office");
            var version = office?.GetSubKeyNames()
                .Where(name => decimal.TryParse(name, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out _))
                .Where(name => RegistryAclHelper.SubKeyExists(office, name + @"\Common\InstallRoot") || RegistryAclHelper.SubKeyExists(office, name + @"\ClickToRunStore"))
                .OrderByDescending(name => decimal.Parse(name, System.Globalization.CultureInfo.InvariantCulture))
                .FirstOrDefault();
            if (version != null)
            {
                return version;
            }
        }
        catch (Exception ex)
        {
            context.LogWarning(ex, "Could not read the installed Office version");
        }

        context.ReportInfo("No installed Office version found, using 16.0");
        return "16.0";
    }
}
