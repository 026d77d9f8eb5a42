/*
 * Sets up the proxy's HTTP pipeline. Each path listed in configuration is forwarded to the REST
 * service whose base URL comes from the registry, and other traffic reaches the routed gRPC agent
 * services. The injected IConfigurationProvider supplies both the endpoint list and that base URL
 * while Configure runs.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Configuration;
using WelbeRia.PowerSyncPro.AgentProxy.HttpProxy;
using WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.Control;
using WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.OfflineDomainJoin;
using WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.Process;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro.AgentProxy.Composition
{
    public class Startup
    {
        private readonly IConfigurationProvider configurationProvider;

        public Startup(
            IConfigurationProvider configurationProvider) =>
            this.configurationProvider = configurationProvider;

        public void ConfigureServices(IServiceCollection services)
        {
            _ = services.AddProxy(options =>
            {
                // Redirects are not followed, so a redirect from the upstream service is passed
                // back to the caller instead of being followed here.
                options.MessageHandler =
                    new HttpClientHandler { AllowAutoRedirect = false };
                options.PrepareRequest =
                    (originalRequest, requestMessage) =>
                    {
                        // Host.Host is the host name without the port.
                        requestMessage.Headers.Add(
                            "X-Forwarded-Host", originalRequest.Host.Host
                            );
                        return Task.FromResult(0);
                    };
            });
        }
        public void Configure(IApplicationBuilder app)
        {
            _ = app.UseRouting();

            // Needs the endpoints section to exist, because a missing section binds to null and
            // ForEach then throws.
            this.configurationProvider.Endpoints.ForEach(endpointConfig =>
            {
                _ = app.Map(endpointConfig.Endpoint, app =>
                {
                    _ = app.UseProxy(new System.Uri(this.configurationProvider.PspRESTUrl + endpointConfig.Endpoint));
                });
            });

            _ = app.UseEndpoints(endpoints =>
            {
                _ = endpoints.MapGrpcService<AgentControlLoopService>();
                _ = endpoints.MapGrpcService<ExportObjectService>();
                _ = endpoints.MapGrpcService<ImportObjectService>();
                _ = endpoints.MapGrpcService<ImportContainersService>();
                _ = endpoints.MapGrpcService<RefreshSchemaService>();
                _ = endpoints.MapGrpcService<RemoteLoggingService>();
                _ = endpoints.MapGrpcService<PasswordSyncService>();
                _ = endpoints.MapGrpcService<RemotePasswordSyncService>();
                _ = endpoints.MapGrpcService<RemoteSidHistoryService>();
                _ = endpoints.MapGrpcService<OfflineDomainJoinService>();
            });
        }

    }
}
