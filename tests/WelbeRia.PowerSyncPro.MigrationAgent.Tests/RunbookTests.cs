using Microsoft.Extensions.DependencyInjection;
using Migration;
using Newtonsoft.Json;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

namespace WelbeRia.PowerSyncPro.MigrationAgent.Tests;

public class RunbookTests
{
    [Fact]
    public void ServerRunbookBecomesPhasesInOrderAndSurvivesTheRunbooksFile()
    {
        Environment.SetEnvironmentVariable("WINDOWSHOST_REGISTRY_DIR", Directory.CreateTempSubdirectory().FullName);
        using var host = Program.CreateHostBuilder([]).Build();
        var resolver = host.Services.GetRequiredService<IIdentityResolver>();
        var dto = new AgentRunbookDto
        {
            Id = Guid.NewGuid(),
            Name = "Move to target",
            DirectoryTypeToJoinTo = DirectoryJoinType.ActiveDirectory,
            AdDomainJoinUsername = "joiner",
            AdDomainJoinPassword = [1, 2, 3],
            PermissionUpdateType = PermissionUpdateType.OnlyAdd,
            UpdateFileSystemPermissions = true,
        };

        var runbook = resolver.ResolveIdentity(dto);

        Assert.Equal(dto.Id, runbook.Id);
        Assert.Equal("Move to target", runbook.Name);
        Assert.Equal(RunbookStatus.NotStarted, runbook.Status);
        Assert.Equal([typeof(MigrationStep), typeof(DomainJoinRunbook2), typeof(PermissionUpdateTask), typeof(TenantReconfigurationPhase), typeof(CommandPackagePhase)],
            runbook.Phases.Select(p => p.GetType()));
        var join = runbook.GetPhase<DomainJoinRunbook2>();
        Assert.Equal(DirectoryJoinType.ActiveDirectory, join.DirectoryTypeToJoinTo);
        Assert.Equal("joiner", join.AdDomainJoinUsername);
        Assert.True(join.IsReady(null));

        var file = JsonConvert.SerializeObject(new Dictionary<Guid, Runbook> { [runbook.Id] = runbook });
        var loaded = JsonConvert.DeserializeObject<Dictionary<Guid, Runbook>>(file)[runbook.Id];
        Assert.Equal(runbook.Phases.Select(p => p.GetType()), loaded.Phases.Select(p => p.GetType()));
        Assert.Equal("joiner", loaded.GetPhase<DomainJoinRunbook2>().AdDomainJoinUsername);

        // The runners of the domain join, permissions, applications and completion phases resolve from the program's own host.
        Assert.IsType<PrivilegeRestoreTask>(host.Services.GetRequiredService<IRequestHandler<PermissionUpdateTask>>());
        Assert.IsType<DomainJoinRunbook>(host.Services.GetRequiredService<IRequestHandler<DomainJoinRunbook2>>());
        Assert.IsType<MigrationRunbook>(host.Services.GetRequiredService<IRequestHandler<TenantReconfigurationPhase>>());
        Assert.IsType<RunbookWorker>(host.Services.GetRequiredService<IRequestHandler<CommandPackagePhase>>());

        // A domain join with no account and no offline join is not eligible.
        join.AdDomainJoinUsername = null;
        Assert.False(join.IsReady(null));
    }
}
