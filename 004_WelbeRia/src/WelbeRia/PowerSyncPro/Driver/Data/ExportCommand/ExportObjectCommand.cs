/*
 * Describes one object to export, with its action, parent container, identifiers and attributes
 * keyed by name. ToPagedExportObjects splits it for transport, moving every attribute with more
 * than 200 values into its own piece and ending with a piece that holds the object itself;
 * FromPagedExportObjects puts those attributes back. The two must be used as a pair, because
 * splitting removes the large attributes from this object.
 */
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.Driver.Data.ExportCommand;

public class ExportObjectCommand {

    /// <summary>
    /// What actions need to be taken against a specific object, like searching, creating or updating.
    /// </summary>
    public ExportAction ExportAction { get; set; }
    public string ParentContainerName { get; set; }
    public string ParentContainerDistinguishedName { get; set; }
    public ObjectType ObjectType { get; set; }
    public string ObjectName { get; set; }
    public string ObjectUid { get; set; }

    /// <summary>
    /// This is the unique node Id for the object. 
    /// </summary>
    public Guid Id { get; set; }

    public string MasterSourceObjectUid { get; set; }


    public string SourceObjectName { get; set; }

    public string ContactToConvertObjectUid { get; set; }

    public Dictionary<string, AttributeCommands> Attributes { get; set; }


    public ExportObjectCommand()
    {
        // Keys ignore case, so "cn" and "CN" name the same attribute.
        Attributes = new Dictionary<string, AttributeCommands>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns null when the attribute is absent, but an empty string when it is present with no
    /// non-null value.
    /// </summary>
    public string GetAttributeValueAsString(string propertyName)
    {
        if (!Attributes.ContainsKey(propertyName))
        {
            return null;
        }
        return Attributes[propertyName].GetValueAsString();
    }

    public PagedExportObjectCommand[] ToPagedExportObjects()
    {
        List<PagedExportObjectCommand> ret = new List<PagedExportObjectCommand>();
        foreach (AttributeCommands attribute in Attributes.Values)
        {
            // The threshold is strict: 200 values stay inline, while 201 are split out.
            if (attribute.Values.Count > 200)
            {
                ret.Add(new PagedExportObjectCommand
                {
                    IsPagedAttributeCommand = true,
                    IsPagedParentCommand = false,
                    PagedAttributeCommand = attribute,
                });
                // Removal relies on the dictionary key matching AttributeName, and throws
                // otherwise.
                if (!Attributes.Remove(attribute.AttributeName))
                {
                    throw new InvalidOperationException("Unable to remove paged object from parent. ");
                }
            }
        }

        // The parent piece holds this same instance, not a copy, and always comes last.
        ret.Add(new PagedExportObjectCommand { IsPagedParentCommand = true, ParentCommand = this, PagedSendComplete = true });
        return ret.ToArray();

    }

    public static ExportObjectCommand FromPagedExportObjects(PagedExportObjectCommand[] transportedObjects)
    {
        ExportObjectCommand exportObject = null;
        foreach (PagedExportObjectCommand pagedExportObjectCommand in transportedObjects)
        {
            // If several pieces are marked as parent, the last one wins.
            if (pagedExportObjectCommand.IsPagedParentCommand)
            {
                exportObject = pagedExportObjectCommand.ParentCommand;
            }
        }

        if (exportObject == null)
        {
            throw new InvalidOperationException("No parent command object in collection. Not able to assemble ExportObjectCommand from transported objects. ");
        }
        foreach (PagedExportObjectCommand pagedExportObjectCommand in transportedObjects)
        {
            if (pagedExportObjectCommand.IsPagedAttributeCommand)
            {
                // Add throws if the object already has an attribute of that name, ignoring case.
                exportObject.Attributes.Add(pagedExportObjectCommand.PagedAttributeCommand.AttributeName, pagedExportObjectCommand.PagedAttributeCommand);
            }
        }
        return exportObject;
    }
}
