/*
 * Registers a GrpcOptions instance as IOptions<GrpcOptions>, then fills it from the "GrpcOptions"
 * configuration section and returns the same instance to the caller.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace WelbeRia.PowerSyncPro;
public static class ServiceCollectionExtensions
{
    public static GrpcOptions AddGrpcConfigOptions(this IServiceCollection services, IConfiguration configuration)
    {
        var grpcOptions = new GrpcOptions();
        // The object is registered before it is filled in. Options.Create wraps this same
        // instance, so the assignments below still reach the registered options.
        services.AddSingleton(Microsoft.Extensions.Options.Options.Create(grpcOptions));
        var config = configuration.GetSection(nameof(GrpcOptions));
        if (config == null)
        {
            return grpcOptions;
        }

        var value = config["MaxReceiveMessageSize"];
        // Only the exact text "True" enables detailed errors, because the comparison is
        // case-sensitive; "true" or "1" leave it off.
        grpcOptions.EnableDetailedErrors = config["EnableDetailedErrors"] == bool.TrueString;
        if (value is null)
        {
            return grpcOptions;
        }

        // A number replaces the 4 MB default and an empty value sets it to null. Any other text,
        // or a missing key, keeps the default.
        if (int.TryParse(value, out var maxReceiveMessageSize))
        {
            grpcOptions.MaxReceiveMessageSize = maxReceiveMessageSize;
        }
        else if (value == string.Empty)
        {
            grpcOptions.MaxReceiveMessageSize = null;
        }

        return grpcOptions;
    }
}
