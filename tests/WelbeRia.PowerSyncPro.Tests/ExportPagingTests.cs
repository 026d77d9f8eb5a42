using System.Text.Json;
using WelbeRia.PowerSyncPro.Driver.Data.ExportCommand;
using WelbeRia.PowerSyncPro.Serialization;

namespace WelbeRia.PowerSyncPro.Tests;

public class ExportPagingTests
{
    private static AttributeCommands Values(string name, int count) => new()
    {
        AttributeName = name,
        Values = Enumerable.Range(0, count).Select(i => new AttributeCommand { Value = $"CN=M{i},DC=corp" }).ToList()
    };

    [Fact]
    public void BigMultiValuedAttributes_ArePagedAndReassembled()
    {
        var command = new ExportObjectCommand { ObjectName = "Group1" };
        command.Attributes.Add("member", Values("member", 450));
        command.Attributes.Add("description", Values("description", 1));
        command.Attributes.Add("managedObjects", Values("managedObjects", 201));

        var pages = command.ToPagedExportObjects();

        Assert.Equal(3, pages.Length);
        Assert.True(pages[^1].IsPagedParentCommand && pages[^1].PagedSendComplete);
        Assert.Equal(["description"], pages[^1].ParentCommand.Attributes.Keys);

        // Each page travels on its own, as JSON, to the sync agent.
        var received = pages
            .Select(p => JsonSerializer.Deserialize<PagedExportObjectCommand>(
                JsonSerializer.Serialize(p, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions),
                DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions))
            .ToArray();
        var rebuilt = ExportObjectCommand.FromPagedExportObjects(received);

        Assert.Equal("Group1", rebuilt.ObjectName);
        Assert.Equal(450, rebuilt.Attributes["member"].Values.Count);
        Assert.Equal(201, rebuilt.Attributes["managedObjects"].Values.Count);
        Assert.Equal("CN=M449,DC=corp", rebuilt.Attributes["member"].Values[449].Value);
    }
}
