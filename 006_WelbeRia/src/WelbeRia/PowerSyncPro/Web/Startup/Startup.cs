/*
 * Sets up the web host in two phases that share one configuration root read in the constructor.
 * ConfigureServices binds settings and registers MVC, gRPC, authentication, Hangfire storage,
 * SignalR and the ABP/Castle container. Configure then builds the request pipeline in a fixed
 * order: ABP and error handling first, then static files and routing, then authentication and
 * authorization, then Hangfire, and endpoint mapping last. The same configuration root is also put
 * into the Castle container, so ABP components resolve the instance the host uses.
 */
using Abp;
using Abp.AspNetCore;
using Abp.AspNetCore.SignalR.Hubs;
using Abp.AspNetCore.Mvc.Antiforgery;
using Abp.Castle.Logging.Log4Net;
using Castle.Facilities.Logging;
using Grpc.AspNetCore.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Hangfire;
using Hangfire.PostgreSql;
using WelbeRia.PowerSyncPro.Web.Resources;
using WelbeRia.PowerSyncPro.ComplexFunctions;
using WelbeRia.PowerSyncPro.Configuration.ImportExport.Hubs;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using System;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Configuration;
using Microsoft.FeatureManagement;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Linq;
using Abp.Json;
using Microsoft.Extensions.Logging.EventLog;
using Microsoft.Extensions.WebEncoders;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.IO;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;


namespace WelbeRia.PowerSyncPro.Web.Startup
{
    public class Startup
    {
        /// <summary>
        /// Read once and reused by both phases instead of rebuilding configuration for each caller.
        /// </summary>
        private readonly IConfigurationRoot _appConfiguration;

        public Startup(IWebHostEnvironment env)
        {
            _appConfiguration = env.GetAppConfiguration();
        }
        public void ConfigureServices(IServiceCollection services)
        {
            var config = _appConfiguration;
            
            services.AddOptions();
            
#pragma warning restore 612
            // If the JobConfig section is missing, binding leaves the JobConfig properties at
            // their defaults rather than failing.
            services.Configure<JobConfig>(config.GetSection("JobConfig"));
            
            services.Configure<AgentConfig>(config.GetSection("AgentConfig"));
            
            services.Configure<WelbeRia.PowerSyncPro.ComplexFunctions.ComplexFunctionConfig>(config.GetSection("ComplexExpressions"));
            // Feature flags come from the FeatureSwitches section instead of the library's default
            // section name.
            services.AddFeatureManagement(config.GetSection("FeatureSwitches")); 
            //Configure MVC
            services.AddControllersWithViews(options =>
                {
                    // Checks antiforgery tokens on every request except GET, HEAD, OPTIONS and
                    // TRACE; the ABP filter on the next line is added alongside it.
                    options.Filters.Add(new AutoValidateAntiforgeryTokenAttribute());
                    options.Filters.Add(new AbpAutoValidateAntiforgeryTokenAttribute());
                    // Inserted at index 0 so this provider is tried before the built-in ones,
                    // which would otherwise bind DateTime values first.
                    options.ModelBinderProviders.Insert(0, new Abp.AspNetCore.Mvc.ModelBinding.AbpDateTimeModelBinderProvider());
                })
                .AddNewtonsoftJson(x =>
                {
                    // Camel-case naming turns a property such as UserName into userName in JSON.
                    x.SerializerSettings.ContractResolver = new AbpMvcContractResolver
                    {
                        NamingStrategy = new CamelCaseNamingStrategy()
                    };
                    //This setting means that deserialisation exception messages are not returned when bad content is supplied in a request.
                    //This could be a security concern because it allows an attacker to know what went wrong.
                    x.AllowInputFormatterExceptionMessages = false;

                });

            // Reads the gRPC settings; only the two values copied below reach the server options.
            GrpcOptions grpcSettings = services.AddGrpcConfigOptions(_appConfiguration);

            services.AddGrpc(delegate(GrpcServiceOptions options)
            {
                options.EnableDetailedErrors = grpcSettings.EnableDetailedErrors;
                // Incoming gRPC messages larger than this size are rejected.
                options.MaxReceiveMessageSize = grpcSettings.MaxReceiveMessageSize;
            });

            DalConfigurationAspNetCoreModule.Configure(services);

            AuthConfigurer.Configure(services, _appConfiguration);

            services.ConfigureApplicationCookie(delegate(CookieAuthenticationOptions options)
            {
                // With Strict, the browser sends the cookie on same-site requests only, so
                // following a link from another site arrives without a session.
                options.Cookie.SameSite = SameSiteMode.Strict;
            });
            
            //Hangfire(Enable to use Hangfire instead of default job manager)
            services.AddHangfire(configuration => configuration.UsePostgreSqlStorage(options => options.UseNpgsqlConnection(_appConfiguration.GetConnectionString("Default"))));
            
            // Scoped, so each request gets its own resource manager.
            services.AddScoped<IWebResourceManager, WebResourceManager>();

            services.Configure<WebEncoderOptions>(delegate (WebEncoderOptions options)
            {
                // Allowing every range stops Razor from escaping non-Latin text, so "é" is written
                // as is rather than as "&#xE9;".
                options.TextEncoderSettings = new TextEncoderSettings(new UnicodeRange[1]
                {
                    UnicodeRanges.All
                });
            });

            #pragma warning restore 612
            services.Configure<EventLogSettings>(delegate (EventLogSettings settings)
            {
                // Entries written to the Windows Event Log appear under this source name.
                settings.SourceName = "PowerSyncPro";
            });

            // Hub services have to be registered here so the hubs mapped in Configure can be
            // resolved.
            services.AddSignalR();

            // Configure Abp and Dependency Injection
            services.AddAbpWithoutCreatingServiceProvider<PowerSyncProWebMvcModule>(delegate(AbpBootstrapperOptions options)
            {
                // Castle logging is routed to log4net and configured from log4net.config.
                options.IocManager.IocContainer.AddFacility<LoggingFacility>(delegate (LoggingFacility f){
                    f.UseAbpLog4Net().WithConfig("log4net.config");
                });

                // Lets Castle-resolved components inject IConfigurationRoot and get the same
                // instance the host uses.
                options.IocManager.IocContainer.Register(Castle.MicroKernel.Registration.Component.For<IConfigurationRoot>().Instance(_appConfiguration));
            });
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory)
        {
             app.UseAbp(delegate (AbpApplicationBuilderOptions options) {
                 // Turns off ABP's own request localization middleware.
                 options.UseAbpRequestLocalization = false; 
             });
             
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Outside Development, an unhandled exception re-runs the request against /Error.
                app.UseExceptionHandler("/Error");
            }

            var fileExtensionContentTypeProvider = new FileExtensionContentTypeProvider();
            // Only .css is overridden so that it carries a charset; every other extension keeps
            // the default mapping.
            fileExtensionContentTypeProvider.Mappings[".css"] = "text/css; charset=utf-8";
            app.UseStaticFiles(new StaticFileOptions { ContentTypeProvider = fileExtensionContentTypeProvider });

            ConfigureExternalPackages(app);
            
            // Routing must come before authentication and authorization so they can see the
            // selected endpoint's metadata, and UseEndpoints must come after them.
            app.UseRouting();
            
            app.UseAuthentication();
            // Runs between cookie authentication and authorization and is passed the scheme name
            // "Bearer".
            app.UseJwtTokenMiddleware("Bearer");
            app.UseAuthorization();
            
            //Adding it after UseAuthorization makes the the HangFire work again
            
            app.UseHangfireServer(new BackgroundJobServerOptions
            {
                WorkerCount = System.Math.Min(Environment.ProcessorCount * 2, 20)
            });


            // Serves the dashboard at /hangfire with default dashboard options.
            app.UseHangfireDashboard("/hangfire", 
                new Hangfire.DashboardOptions()
            );
            
            app.UseEndpoints(delegate(IEndpointRouteBuilder endpoints)
            {
                // Exposes every gRPC service registered in the application over HTTP.
                endpoints.MapGrpcServices();
                // This hub and the import/export hub below need the AddSignalR registration made
                // in ConfigureServices.
                endpoints.MapHub<AbpCommonHub>(pattern: "/signalr");
                //Hub Endpoints
                endpoints.MapHub<ImportExportConfigurationHub>(pattern: "/signalr-importExportConfigurationHub");

                // A bare "sync" URL resolves to the Index action of the Scheduling controller in
                // the Sync area.
                endpoints.MapAreaControllerRoute("SyncRoute", "Sync", "sync/{controller=Scheduling}/{action=Index}/{id?}");
                // For example, "migrationAgent/Dashboard/Index/5" reaches Dashboard.Index in the
                // MigrationAgent area with id 5.
                endpoints.MapAreaControllerRoute("MigrationAgentRoute", "MigrationAgent", "migrationAgent/{controller=Dashboard}/{action=Index}/{id?}");

                // The area routes are mapped before this one, and "/" resolves to Home/Index.
                endpoints.MapControllerRoute(name: "default", pattern: "{controller=Home}/{action=Index}/{id?}");
                
            }); 
        }

        private void ConfigureExternalPackages(IApplicationBuilder app)
        {
        }

        /// <summary>
        /// Registers a static-file handler only when the folder exists. For example, a root of
        /// "C:\res" with requestPath "/res" serves C:\res\a.js at /res/a.js, and a missing folder
        /// registers nothing.
        /// </summary>
        private void UseStaticFiles(IApplicationBuilder app, string resourcesRootPath, string requestPath)
        {
            if (Directory.Exists(resourcesRootPath))
            {
                app.UseStaticFiles(new StaticFileOptions()
                {
                    FileProvider = new
                        PhysicalFileProvider(resourcesRootPath),
                    RequestPath = requestPath
                });
            }
        }
    }
}
