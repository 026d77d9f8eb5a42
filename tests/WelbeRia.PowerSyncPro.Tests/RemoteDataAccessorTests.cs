using Microsoft.Extensions.DependencyInjection;
using WelbeRia.PowerSyncPro.ProxyAgent;

namespace WelbeRia.PowerSyncPro.Tests;

public class RemoteDataAccessorTests
{
    [Fact]
    public void GetTransfer_GivesOneTransportPerCorrelationId()
    {
        var services = new ServiceCollection();
        services.Configure<JobConfig>(c => c.RemoteAgentTimeout = TimeSpan.FromMinutes(1));
        services.AddTransient<IRefreshSchemaDataTransport, RefreshSchemaDataTransport>();
        services.AddSingleton(typeof(IRemoteDataAccessor<>), typeof(RemoteDataAccessor<>));
        using var provider = services.BuildServiceProvider();

        var accessor = provider.GetRequiredService<IRemoteDataAccessor<IRefreshSchemaDataTransport>>();
        var first = accessor.GetTransfer("job-1");

        Assert.Same(first, provider.GetRequiredService<IRemoteDataAccessor<IRefreshSchemaDataTransport>>().GetTransfer("job-1"));
        Assert.Equal("job-1", first.CorrelationId);
        var second = accessor.GetTransfer("job-2");
        Assert.NotSame(first, second);
        Assert.NotEqual(first.Id, second.Id);

        // Until the agent connects, a job waiting on the transport is told so.
        Assert.Throws<RemoteAgentException>(first.ThrowIfNotConnected);
        first.IsAgentConnected = true;
        first.ThrowIfNotConnected();

        accessor.ClearQueues("job-1");
        Assert.NotSame(first, accessor.GetTransfer("job-1"));
    }
}
