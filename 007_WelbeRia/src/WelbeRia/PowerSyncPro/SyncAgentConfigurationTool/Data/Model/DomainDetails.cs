/*
 * Bindable list of domain details that reports unsaved changes when items were added or removed
 * through its own methods, or when any item reports changes; ResetChangeTracking clears both.
 */
using System.ComponentModel;

namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Model;

public class DomainDetails : BindingList<DomainDetail>
{
    private bool unsavedChanges;

    public bool UnsavedChanges
    {
        get
        {
            if (this.unsavedChanges)
            {
                return true;
            }
            // Only the methods below set the list's own flag; items added or removed through the
            // inherited Add or Remove count only if an item itself reports changes.
            return this.Any(w => w.UnsavedChanges);
        }
    }

    public void AddDomainDetail(DomainDetail item)
    {
        this.unsavedChanges = true;
        this.Add(item);
    }

    public void RemoveDomainDetail(DomainDetail item)
    {
        this.unsavedChanges = true;
        var _ = this.Remove(item);
    }

    public void ResetChangeTracking()
    {
        // Each item's dirty state is cleared before the list flag, so UnsavedChanges reads false
        // afterwards.
        this.ToList().ForEach(w => w.ResetDirty());
        this.unsavedChanges = false;
    }
}
