/*
 * Extension methods that set up the dependency container. AddScannedServices registers this
 * assembly's classes by reflection: those marked HostedService as singletons and all others as
 * transient, each as itself and its interfaces. AddAgentHttpClient configures the named "Agent"
 * client with a version user agent, no client timeout and a Polly policy. The policy retries
 * transient failures forever, with doubling waits in minutes capped by PollingInterval. Each retry
 * logs, may mark the agent unregistered, and refreshes any IRefreshable.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using WelbeRia.PowerSyncPro.MigrationAgent;
using GrpcDotNetNamedPipes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Extensions.Http;

namespace Migration;

public static class ServiceRegistration
{
    /// <summary>
    /// Listed types are dropped from the singleton pass. The transient pass takes only classes
    /// without the attribute, so they are left out of the scan entirely.
    /// </summary>
    private static readonly Type[] ExcludedType =
    [
        typeof(ServiceUnavailableNotifier)
    ];

    public static void AddScannedServices(this IServiceCollection services)
    {
        // The false arguments turn off the public-only filter, so internal classes are scanned
        // too.
        services.Scan(scan => scan
            .FromAssemblies(Assembly.GetExecutingAssembly())   // this assembly
            .AddClasses(c => c.WithAttribute<HostedServiceAttribute>()
                .Where(t => !ExcludedType.Contains(t)), false)
            .AsSelfWithInterfaces()
            .WithSingletonLifetime()
            .AddClasses(c => c.WithoutAttribute<HostedServiceAttribute>(), false)
            .AsSelfWithInterfaces()
            .WithTransientLifetime());
    }

    public static void AddAgentHttpClient(this IServiceCollection services)
    {
        services.AddHttpClient("Agent", httpclient =>
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var userAgent = new ProductInfoHeaderValue("PowerSyncPro", version);
            httpclient.DefaultRequestHeaders.UserAgent.Add(userAgent);
            httpclient.Timeout = System.Threading.Timeout.InfiniteTimeSpan; // Infinite as default, overriden in task timeout configurations
        }).AddPolicyHandler((sp, r) =>
        {
            return HttpPolicyExtensions
                .HandleTransientHttpError()
                .WaitAndRetryForeverAsync(
                    sleepDurationProvider: attempt =>
                    {
                        // Attempt 1 waits 1 minute, attempt 2 waits 2, and so on up to 64 at
                        // attempt 7. Later attempts stay at 64 because of the clamp.
                        var minutes = Math.Pow(2, Math.Clamp(attempt, 1, 7) - 1);
                        var cap = 64; //Attempt to find setting for polling Interval when deciding back off, default to 64 if not found
                        try
                        {
                            var config = sp.GetService<IConfiguration>()!;
                            // Read on every retry. With PollingInterval at 60, attempt 7 waits 60
                            // minutes instead of 64.
                            cap = Convert.ToInt32(config["PollingInterval"].ToString());
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                        return TimeSpan.FromMinutes(Math.Min(cap, minutes)); // Decided by polling interval setting
                    },
                    onRetry: (outcome, retry, wait) =>
                    {
                        var loggerFactory = sp.GetService<ILoggerFactory>();
                        var content = "";
                        var reason="";
                        try
                        {
                            if (r.RequestUri!.ToString().Contains("/register"))
                            {
                                //Register endpoint returned an error, likely a revoked apikey, mark the agent as not registered so that it may register itself again
                                var buildingApi = sp.GetService<IStateful>();
                                buildingApi.CurrentState = AgentService.State.Notregistered;
                            }
                            else
                            {
                                // Sync-over-async read of the error body for the log. When the
                                // outcome holds an exception rather than a response, this throws
                                // and the catch leaves content empty.
                                content = outcome.Result.Content.ReadAsStringAsync().Result;
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                        // Uses the status code when there is a response, and otherwise the
                        // exception's message.
                        reason = outcome.Result?.StatusCode.ToString() ?? outcome.Exception.Message;
                        loggerFactory?.CreateLogger("Agent API")?.LogError(
                            $"A transient HTTP error occurred while contacting PSP server: Error code: {outcome.Result?.StatusCode ?? default(HttpStatusCode)} - {reason}. Waiting for {wait.TotalMinutes} minute(s), then making retry {retry}. Response was: {content}");
                        // Lets a registered IRefreshable react to the outage. The null check skips
                        // this when none is registered.
                        sp.GetService<IRefreshable>()?.Refresh();
                        
                    });
        });
    }
}
