/*
 * Builds gRPC server options from the "GrpcOptions" configuration section, registers them as a
 * singleton IOptions and returns the same instance. The options are registered before being
 * filled, so the registered wrapper and the returned object share one instance and see every value
 * set afterwards.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace DirectorySync
{
    public static class GrpcServiceExtensions
    {
        public static GrpcServerOptions
            AddGrpcOptions(
                this IServiceCollection services,
                IConfiguration configuration)
        {
            var grpcOptions = new GrpcServerOptions();

            services.AddSingleton(
                Options.Create(grpcOptions));

            var grpcOptionsSection = configuration.GetSection("GrpcOptions");

            if ((grpcOptionsSection == null))
            {
                return grpcOptions;
            }

            var detailedErrors = grpcOptionsSection["EnableDetailedErrors"];
            var maxReceiveMessageSize = grpcOptionsSection["MaxReceiveMessageSize"];

            // The comparison is exact and case-sensitive against "True", so "true" or "1" leaves
            // detailed errors off.
            grpcOptions.EnableDetailedErrors = detailedErrors == bool.TrueString;

            if ((maxReceiveMessageSize == null))
            {
                return grpcOptions;
            }

            if ((int.TryParse(maxReceiveMessageSize, out var maxReceiveMessageSizeInt)))
            {
                grpcOptions.MaxReceiveMessageSize = maxReceiveMessageSizeInt;
            }
            else if ((maxReceiveMessageSize == string.Empty))
            {
                grpcOptions.MaxReceiveMessageSize = default(int?);
            }

            return grpcOptions;
        }
    }
}
