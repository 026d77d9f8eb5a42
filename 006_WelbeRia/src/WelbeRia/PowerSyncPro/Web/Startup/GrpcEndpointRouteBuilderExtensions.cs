using Microsoft.AspNetCore.Routing;

namespace WelbeRia.PowerSyncPro.Web.Startup;

public static class GrpcEndpointRouteBuilderExtensions
{
    /// <summary>Maps the server's gRPC services for the sync agents; none is built yet.</summary>
    public static IEndpointRouteBuilder MapGrpcServices(this IEndpointRouteBuilder endpoints)
    {
        return endpoints;
    }
}
