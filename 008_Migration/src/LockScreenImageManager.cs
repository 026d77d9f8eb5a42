/*
 * Points the Windows lock screen at a migration-in-progress image and later restores the earlier
 * setting. Send chooses the image path, then writes it into the PersonalizationCSP key and the
 * Personalization policy value. Any earlier policy value is saved in the Runbook's SavedSettings
 * under "Lockscreen". Dispatch reads that entry to undo the change, so both calls need the same
 * Runbook. Failures in either call are logged, not thrown.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Migration;

internal class LockScreenImageManager(IFileStore fileSystemWrapper) : IDispatcher
{
    private readonly IFileStore _fileSystemWrapper = fileSystemWrapper;

    public void Send(ImageFormat scriptType, string? migrationImageConfigName, byte[] migrationImageData, Runbook migrationContext, ILoggingContext logAppender)
    {
        // The Custom format sets nothing at all: no image file and no registry values.
        if (scriptType == ImageFormat.Custom)
        {
            return;
        }

        // Only the Default format needs a caller-supplied name and data; any other non-Custom
        // format falls through to the bundled image.
        if (scriptType == ImageFormat.Default)
        {
            //If we don't have an image data or a config setting, skip this action
            if (migrationImageConfigName == null || migrationImageData == null)
            {
                return;
            }
        }

        try
        {
            // The path is resolved before any registry write, so a failed file write leaves the
            // registry untouched.
            string imagePath = SetUpMigrationInProgressImagePath(migrationContext, scriptType, migrationImageConfigName, migrationImageData);

            SetPersonalizationCspRegistryEntry(imagePath);
            SetPersonalizationPolicyRegistryEntry(imagePath, migrationContext);
        }
        catch (Exception ex)
        {
            logAppender.ReportError(ex, "Could not set migration in progress image");
        }
    }

    private string SetUpMigrationInProgressImagePath(Runbook migrationContext, ImageFormat scriptType, string? migrationImageConfigName, byte[] migrationImageData)
    {
        // The image is stored under a folder named after the Runbook Id. An existing file is kept
        // rather than overwritten, so repeat calls reuse it.
        if (scriptType == ImageFormat.Default)
        {
            migrationImageConfigName = Path.Combine(migrationContext.Id.ToString(), migrationImageConfigName!);
            if (!_fileSystemWrapper.DoesFileExist(migrationImageConfigName))
            {
                _fileSystemWrapper.WriteAllBytes(migrationImageConfigName, migrationImageData);
            }

            return _fileSystemWrapper.GetFullPath(migrationImageConfigName);
        }

        // Non-Default formats use the JPEG in the DefaultResources folder beside the entry
        // assembly.
        return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!, "DefaultResources", "PSP_LockScreen_16x9.jpg");
    }

    private void SetPersonalizationCspRegistryEntry(string imagePath)
    {
        // CreateSubKey opens the key or creates it, so the values below are written even when the
        // key did not exist.
        using var personalisationCsp = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\PersonalizationCSP", true);
        if (personalisationCsp != null)
        {
            personalisationCsp.SetValue("LockScreenImagePath", imagePath, RegistryValueKind.String);
            personalisationCsp.SetValue("LockScreenImageUrl", imagePath, RegistryValueKind.String);
            personalisationCsp.SetValue("LockScreenImageStatus", 1, RegistryValueKind.DWord);
        }
    }

    private void SetPersonalizationPolicyRegistryEntry(string migrationImagePath, Runbook migrationContext)
    {
        using var personalisationPolicy = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Windows\Personalization", true);
        if (personalisationPolicy != null)
        {
            // The existing policy value is read before it is overwritten so that Dispatch can put
            // it back; an empty or missing value is not saved.
            string backupValue = personalisationPolicy.GetValue("LockScreenImage", null) as string;
            if (!string.IsNullOrEmpty(backupValue))
            {
                migrationContext.SavedSettings["Lockscreen"] = backupValue;
                migrationContext.NotifySaved();
            }

            personalisationPolicy.SetValue("LockScreenImage", migrationImagePath, RegistryValueKind.String);
        }
    }

    public void Dispatch(Runbook migrationContext, ILoggingContext logAppender)
    {
        try
        {
            logAppender.ReportInfo("Removing Personalization CSP");
            // Passing false means a missing key is not treated as an error.
            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\PersonalizationCSP", false);

            using var personalisationPolicy = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Microsoft\Windows\Personalization", true);
            if (personalisationPolicy != null)
            {
                // If a value was saved, the original image is restored; otherwise the value Send
                // wrote is removed.
                if (migrationContext.SavedSettings.TryGetValue("Lockscreen", out object? backupPath))
                {
                    personalisationPolicy.SetValue("LockScreenImage", backupPath!, RegistryValueKind.String);
                }
                else
                {
                    personalisationPolicy.DeleteValue("LockScreenImage");
                }
            }
        }
        catch (Exception ex)
        {
            logAppender.ReportError(ex, "Error removing Personalization CSP.");
        }
    }
}
