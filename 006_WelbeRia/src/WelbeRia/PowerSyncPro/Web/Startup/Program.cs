/*
 * Main first moves the working directory to the executable's folder, then builds and runs a
 * generic host with Startup on Kestrel, using ABP's shared Castle Windsor container for DI. A
 * second builder runs the app as a Windows service, with JSON, environment and command-line
 * configuration and the process folder as content root. Both Kestrel setups hide the Server header
 * and hook TLS authentication. On the first HTTPS handshake only, that hook checks the server
 * certificate for a private key and writes to the event log if none is found.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Abp;
using Abp.Dependency;
using Abp.AspNetCore.Dependency;
using WelbeRia.PowerSyncPro.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.EventLog;

namespace WelbeRia.PowerSyncPro.Web.Startup;

public class Program
{
    /// <summary>
    /// This flag is shared by all connections: it is 0 until the first HTTPS handshake claims it,
    /// then 1 for the rest of the process.
    /// </summary>
    private static long forceOneHttpsConnection;

    public static void Main(string[] args)
    {
        ConfigureWorkingDirectory();

        BuildWebHost(args)
            .Build()
            .Run();
    }

    public static IHostBuilder BuildWebHost(string[] args)
    {
        return Host.CreateDefaultBuilder(args)
            .ConfigureWebHostDefaults(
                webBuilder => webBuilder
                    .UseStartup<Startup>()
                    .UseKestrel(options =>
                        {
                            options.AddServerHeader = false;

                            // Kestrel pings a client after 60 s with no incoming HTTP/2 frames and
                            // closes the connection if nothing arrives within 30 s; the service
                            // builder keeps Kestrel's defaults.
                            options.Limits.Http2.KeepAlivePingDelay = TimeSpan.FromSeconds(60);
                            options.Limits.Http2.KeepAlivePingTimeout = TimeSpan.FromSeconds(30);

                            options.ConfigureHttpsDefaults(o =>
                            {
                                o.OnAuthenticate = ForceCertToWorkaroundPerformanceIssue;
                            });
                        }
                    )
            )
            .UseCastleWindsor(IocManager.Instance.IocContainer);
    }

    public static IHostBuilder CreateWindowsServiceHostBuilder(string[] args)
    {
        return Host.CreateDefaultBuilder(args)
            .UseCastleWindsor(IocManager.Instance.IocContainer)
            .UseWindowsService()
            .UseContentRoot(GetCurrentDirectoryOfProcess())
            .ConfigureAppConfiguration((hostingContext, config) =>
            {
                //Setup additional configuration sources (Optional)
                config
                    .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                    .AddJsonFile("appsettings.WindowsService.json", optional: true, reloadOnChange: true);
                // Later sources override earlier ones, so command-line arguments beat environment
                // variables, which beat both JSON files.
                config.AddEnvironmentVariables();
                if (args != null)
                {
                    config.AddCommandLine(args);
                }
            })
            .ConfigureWebHostDefaults(webBuilder =>
            {
                webBuilder
                    .UseStartup<Startup>()
                    .UseKestrel(options =>
                        {
                            options.AddServerHeader = false;

                            options.ConfigureHttpsDefaults(o =>
                            {
                                o.OnAuthenticate = ForceCertToWorkaroundPerformanceIssue;
                            });
                        }
                    );
            });
    }

    
    private static void ForceCertToWorkaroundPerformanceIssue(ConnectionContext context,
           SslServerAuthenticationOptions sslOptions)
    {
        // This atomically swaps 0 for 1. Only the call that sees 0 goes on, so simultaneous first
        // handshakes check the certificate once and every later call returns at once.
        if (Interlocked.CompareExchange(ref forceOneHttpsConnection, 1, 0) != 0)
        {
            return;
        }

        // The outer catch swallows any failure, including resolving the logger, so the handshake
        // goes ahead regardless.
        try
        {
            var cert = sslOptions.ServerCertificate as X509Certificate2;
            if (cert != null)
            {
                bool hasPrivateKey = false;
                // The flag is set only if GetRSAPrivateKey returns; any exception it throws leaves
                // the flag false.
                try
                {
                    var rsaPrivateKey = cert.GetRSAPrivateKey();
                    hasPrivateKey = true;
                }
                catch (Exception)
                {

                }
                if (!hasPrivateKey)
                {
                    IocManager.Instance.Resolve<IEventLogLogger>().LogError("The HTTPs certificate does not have a private key. Please check that manage private key rights are assigned.", EventLogEvent.PrivateKeyMissing);
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }




    /// <summary>
    /// When the main module is known, this moves the working directory to the executable's folder.
    /// Either way it returns the current directory, which becomes the content root.
    /// </summary>
    private static string GetCurrentDirectoryOfProcess()
    {
        var currentProcess = Process.GetCurrentProcess();

        if (currentProcess.MainModule != null)
        {
            var filePath = currentProcess.MainModule.FileName;
            var folder = Path.GetDirectoryName(filePath);
            Directory.SetCurrentDirectory(folder!);
        }

        return Directory.GetCurrentDirectory();
    }

    /// <summary>
    /// 让配置文件和日志文件写入到运行目录
    /// </summary>
    static void ConfigureWorkingDirectory()
    {
        var currentProcess = Process.GetCurrentProcess();

        var filePath = currentProcess.MainModule?.FileName;
        // A null main module or empty path leaves the working directory unchanged.
        if (!string.IsNullOrEmpty(filePath))
        {
            var folder = Path.GetDirectoryName(filePath);
            Directory.SetCurrentDirectory(folder!);
        }
    }
}
