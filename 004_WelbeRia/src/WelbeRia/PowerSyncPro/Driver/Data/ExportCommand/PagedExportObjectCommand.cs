namespace WelbeRia.PowerSyncPro.Driver.Data.ExportCommand;

/// <summary>
/// Transport item holding either a whole parent command or one oversized attribute split off from
/// it.
/// </summary>
public class PagedExportObjectCommand {

    public ExportObjectCommand ParentCommand { get; set; }
    public AttributeCommands PagedAttributeCommand { get; set; }

    public bool IsPagedParentCommand { get; set; }
    public bool IsPagedAttributeCommand { get; set; }

    /// <summary>
    /// Set only on the parent item, which ToPagedExportObjects places last.
    /// </summary>
    public bool PagedSendComplete { get; set; }

}
