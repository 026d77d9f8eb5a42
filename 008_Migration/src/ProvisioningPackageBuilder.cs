using System.Xml.Serialization;
using WelbeRia.PowerSyncPro.MigrationAgent.Actions.DomainJoin.PackageData;

namespace Migration;

/// <summary>
/// Builds the bulk enrollment provisioning package for an Entra ID join: writes the customizations
/// (token and authority) and has the Windows Configuration Designer command line (icd.exe) build the package.
/// </summary>
internal class ProvisioningPackageBuilder(IPackageInstaller packageInstaller) : IAuditWriter
{
    public void WriteAudit(string packageName, string packagePath, string bulkToken, string authority, ILoggingContext logger)
    {
        var customizationsPath = Path.ChangeExtension(packagePath, ".xml");
        Directory.CreateDirectory(Path.GetDirectoryName(customizationsPath)!);
        var customizations = new WindowsCustomizations
        {
            PackageConfig = new PackageConfig { ID = "{" + Guid.NewGuid() + "}", Name = packageName, Version = 1.0m, OwnerType = "ITAdmin", Rank = 0 },
            Settings = new Settings
            {
                Customizations = new SettingsCustomizations
                {
                    Common = new SettingsCustomizationsCommon
                    {
                        Accounts = new SettingsCustomizationsCommonAccounts
                        {
                            Azure = new SettingsCustomizationsCommonAccountsAzure { Authority = authority, BPRT = bulkToken }
                        }
                    }
                }
            }
        };
        using (var stream = File.Create(customizationsPath))
        {
            new XmlSerializer(typeof(WindowsCustomizations)).Serialize(stream, customizations);
        }

        try
        {
            logger.ReportInfo("Building the join package {0}", packagePath);
            var result = packageInstaller.InstallPackageAsync("icd.exe", $"/Build-ProvisioningPackage /CustomizationXML:\"{customizationsPath}\" /PackagePath:\"{packagePath}\" +Overwrite", CancellationToken.None).GetAwaiter().GetResult();
            if (result.ExitCode != 0)
            {
                logger.ReportError("Building the join package failed: {0} {1}", result.StandardOutput, result.StandardError);
            }
        }
        finally
        {
            File.Delete(customizationsPath);
        }
    }
}
