/*
 * Rewrites the security descriptors of local shared printers so that identities with a mapping in
 * the document repository get the same access under their mapped SID. Poll stores the repository
 * in a field and then calls RepermissionPrinters. That method queries WMI for the printers, reads
 * each descriptor and passes it through TranslateOwnerAndGroup and TranslateAccessLists, which
 * edit it in place and report whether anything changed. The descriptor is written back only if
 * something changed. The translation helpers resolve SIDs through the stored repository, so Poll
 * must set it before they run.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Migration;

internal class PrinterShareRepairer : IPollHandler
{
    /// <summary>
    /// Assigned on every Poll call and read through the property below; it is null until Poll runs.
    /// </summary>
    private IDocumentRepository _ObjectIdentityTranslator;

    public PrinterShareRepairer()
    {
        
    }

    private IDocumentRepository ObjectIdentityTranslationTracker
    {
        get { return _ObjectIdentityTranslator; }
        set { _ObjectIdentityTranslator = value; }
    }

    public void Poll(MigrationMode mode, IDocumentRepository documentRepository,
        ILoggingContext logger)
    {
        // Must be set before RepermissionPrinters, because TranslateAce and TryTranslateTrustee
        // resolve SIDs through this property.
        ObjectIdentityTranslationTracker = documentRepository;
        try
        {
            RepermissionPrinters(mode, logger);
        }
        catch (Exception exception)
        {
            // Catches failures outside the per-printer loop, such as the WMI query itself, so Poll
            // logs them instead of throwing.
            logger.ReportError(exception, "Unexpected error repermissioning printer shares");
        }
    }


    private void RepermissionPrinters(MigrationMode mode, ILoggingContext logger)
    {
        // The WQL filter keeps only printers that are both local and shared.
        var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Printer WHERE Local = True AND Shared = True");

        using (var printers = searcher.Get().GetEnumerator())
        {
            while (printers.MoveNext())
            {
                var printer = (ManagementObject)printers.Current;
                var printerName = string.Empty;
                // A failure on one printer is logged and the loop moves on to the next one.
                // printerName stays empty if reading the name fails.
                try
                {
                    printerName = printer["Name"] as string;
                    var result = printer.InvokeMethod("GetSecurityDescriptor", null, null);
                    var returnValue = result["ReturnValue"];
                    var descriptor = result["Descriptor"] as ManagementBaseObject;
                    // With no descriptor there is nothing to edit, so this printer is skipped
                    // after logging.
                    if (descriptor == null)
                    {
                        logger.ReportError("Could not get security descriptor");
                        continue;
                    }

                    var changed = false;
                    changed = TranslateOwnerAndGroup(descriptor, mode);
                    // The non-short-circuit |= still translates the access lists when the owner or
                    // group has already changed.
                    changed |= TranslateAccessLists(descriptor, mode);
                    if (changed)
                    {
                        // The edited descriptor is saved only when some part changed. A non-zero
                        // result is logged in hex.
                        uint errorCode = (uint)printer.InvokeMethod("SetSecurityDescriptor", [descriptor]);
                        if (errorCode == 0)
                        {
                            logger.ReportInfo("Repermissioned Printer: {0}", printerName);
                        }
                        else
                        {
                            logger.ReportError("Could not save permisison changes to printer {0}, error code 0x{1}",
                                printerName,
                                errorCode.ToString("X"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ReportError(ex, "Unexpected error repermissioning printer {0}.", printerName);
                }
            }
        }
    }

    private bool TranslateOwnerAndGroup(ManagementBaseObject descriptor, MigrationMode mode)
    {
        // In any other mode the owner and group are left untouched and false is returned.
        if (mode != MigrationMode.AddAndRemove)
        {
            return false;
        }

        var changed = false;
        var owner = descriptor["Owner"] as ManagementBaseObject;
        if (owner != null)
        {
            if (TryTranslateTrustee(owner, out var translatedOwner))
            {
                descriptor["Owner"] = translatedOwner;
                changed = true;
            }
        }

        var group = descriptor["Group"] as ManagementBaseObject;
        if (group != null)
        {
            if (TryTranslateTrustee(group, out var translatedGroup))
            {
                descriptor["Group"] = translatedGroup;
                changed = true;
            }
        }

        return changed;
    }

    private bool TranslateAccessLists(ManagementBaseObject descriptor, MigrationMode mode)
    {
        var changed = false;

        // Each list is optional, and a missing one is left alone. A translated list replaces the
        // original as a whole array.
        var sacl = descriptor["SACL"] as ManagementBaseObject[];
        if (sacl != null)
        {
            if (TranslateAceList(sacl, out var translatedSacl, mode))
            {
                changed = true;
                descriptor["SACL"] = translatedSacl.ToArray();
            }
        }

        var dacl = descriptor["DACL"] as ManagementBaseObject[];
        if (dacl != null)
        {
            if (TranslateAceList(dacl, out var translatedDacl, mode))
            {
                changed = true;
                descriptor["DACL"] = translatedDacl.ToArray();
            }
        }

        return changed;
    }

    private bool TranslateAceList(ManagementBaseObject[] aces, out List<ManagementBaseObject> translatedAces,
        MigrationMode mode)
    {
        var changed = false;
        translatedAces = [];

        // If one ACE throws, the original ACE is kept, so the rebuilt list never loses entries.
        // changed counts only ACEs that were translated without error.
        foreach (var ace in aces)
        {
            try
            {
                changed |= TranslateAce(ace, translatedAces, mode);
            }
            catch (Exception)
            {
                translatedAces.Add(ace);
            }
        }

        return changed;
    }


    private bool TranslateAce(ManagementBaseObject ace, List<ManagementBaseObject> translatedAces,
        MigrationMode mode)
    {
        var trustee = ace["Trustee"] as ManagementBaseObject;
        if (trustee == null)
        {
            return false;
        }

        var sid = trustee["SIDString"] as string;
        // Resolve is called only for SIDs that pass SidStringValidator.IsValid. A null result
        // means no mapping, and the ACE is kept as it is.
        var translatedSid = SidStringValidator.IsValid(sid)
            ? ObjectIdentityTranslationTracker.Resolve(sid)
            : null;
        if (translatedSid != null)
        {
            // The new ACE copies the access mask, flags and type, so the mapped SID gets the same
            // rights as the original trustee.
            var aceClass = new ManagementClass("Win32_ACE");
            var newAce = aceClass.CreateInstance();
            newAce["AccessMask"] = ace["AccessMask"];
            newAce["AceFlags"] = ace["AceFlags"];
            newAce["AceType"] = ace["AceType"];
            var trusteeClass = new ManagementClass("Win32_Trustee");
            var newTrustee = trusteeClass.CreateInstance();
            newTrustee["SIDString"] = translatedSid;
            newAce["Trustee"] = newTrustee;
            // In OnlyAdd mode the original ACE stays ahead of its copy, so [A] becomes [A, A']. In
            // the other modes A is replaced, giving [A'].
            if (mode == MigrationMode.OnlyAdd)
            {
                translatedAces.Add(ace);
            }

            translatedAces.Add(newAce);
            return true;
        }

        // Unmapped ACEs are kept in their original order.
        translatedAces.Add(ace);
        return false;
    }

    /// <summary>
    /// Any exception here counts as no translation, so a bad owner or group entry never stops the
    /// rest of the printer's descriptor from being processed.
    /// </summary>
    private bool TryTranslateTrustee(ManagementBaseObject source, out ManagementBaseObject translated)
    {
        try
        {
            var trustee = source["Trustee"] as ManagementBaseObject;
            if (trustee == null)
            {
                translated = null;
                return false;
            }

            var sid = trustee["SIDString"] as string;
            // This uses the same validation and lookup rule as TranslateAce.
            var translatedSid = SidStringValidator.IsValid(sid)
                ? ObjectIdentityTranslationTracker.Resolve(sid)
                : null;
            if (translatedSid != null)
            {
                var aceClass = new ManagementClass("Win32_ACE");
                var newAce = aceClass.CreateInstance();
                newAce["AccessMask"] = source["AccessMask"];
                newAce["AceFlags"] = source["AceFlags"];
                newAce["AceType"] = source["AceType"];
                var trusteeClass = new ManagementClass("Win32_Trustee");
                var newTrustee = trusteeClass.CreateInstance();
                newTrustee["SIDString"] = translatedSid;
                newAce["Trustee"] = newTrustee;
                translated = newAce;
                return true;
            }

            translated = null;
            return false;
        }
        catch (Exception)
        {
            translated = null;
            return false;
        }
    }
}
