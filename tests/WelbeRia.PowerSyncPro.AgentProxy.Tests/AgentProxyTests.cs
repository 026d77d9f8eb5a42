using System.Net;
using System.Text;
using Grpc.Net.Client;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.AgentProxy.Tests;

public class AgentProxyTests(ProxyFixture fixture) : IClassFixture<ProxyFixture>
{
    [Fact]
    public async Task RestCallToAnEndpointPathIsForwardedToRestUrl()
    {
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{fixture.RestPort}") };

        var response = await http.PostAsync("/Agent/Register", new StringContent("{\"Step\":1}", Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("/Agent/Register|{\"Step\":1}|127.0.0.1", await response.Content.ReadAsStringAsync());
        // A path outside the configured endpoints is not forwarded.
        Assert.Equal(HttpStatusCode.NotFound, (await http.PostAsync("/Other/Register", new StringContent(""))).StatusCode);
    }

    [Fact]
    public async Task PasswordSyncStreamIsRelayedBothWaysToHostUrl()
    {
        using var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{fixture.GrpcPort}");
        var client = new RemotePasswordSyncService.RemotePasswordSyncServiceClient(channel);
        using var call = client.PasswordSyncStream(cancellationToken: new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);

        await call.RequestStream.WriteAsync(new PasswordSyncResultMessage { InitialRequest = new AgentActiveRequest { ComputerName = "agent1" } });
        Assert.True(await call.ResponseStream.MoveNext(CancellationToken.None));
        Assert.Equal("server:agent1", call.ResponseStream.Current.EncryptedPayload.CommandCorrelationId);

        await call.RequestStream.WriteAsync(new PasswordSyncResultMessage { EncryptedPayload = new EncyrptedDataEnvelope { CommandCorrelationId = "result1" } });
        Assert.True(await call.ResponseStream.MoveNext(CancellationToken.None));
        Assert.Equal("server:result1", call.ResponseStream.Current.EncryptedPayload.CommandCorrelationId);

        // The server ends the stream and the proxy passes the end on, though the agent has not completed its side.
        Assert.False(await call.ResponseStream.MoveNext(CancellationToken.None));
    }
}
