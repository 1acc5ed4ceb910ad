/*
 * Configures the ASP.NET Core web host for the panel: registers services, builds the request
 * pipeline, and maps SignalR hubs chosen by PanelActivator.WorkMode. The host calls
 * ConfigureServices before Configure, and Configure pulls the IHttpContextAccessor and the
 * ProfileManagerChannel hub context registered there into static holders for other code to use.
 * Requests that match no controller, hub or static file under Site/browser get index.html back,
 * with its base href rewritten to the path the client came through. When CommandLine.Remote is
 * set, neither method sets up controllers, hubs or the site.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using Rennodex.DataManager;
using Rennodex.GlobalError.Storage;
using Rennodex.ModBusServer;
using Rennodex.ModBusServer.Communication;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Aggregator.Scheduler;
using Rennodex.Panel.SvcOps;
using Rennodex.Panel3.Communication;
using Rennodex.Panel3.Helpers;
using Rennodex.Panel3.Properties;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.HttpLogging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using System.Threading.Tasks;
using Rennodex.Panel.ProxyModel;
using Rennodex.Panel3.Maintenance;
using Rennodex.Panel.MSD;
using System.Text.Json.Serialization;
using System.Text.Json;
using Rennodex.GCEmulator.VirtualChromatograph;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Microsoft.AspNetCore.Cors.Infrastructure;

namespace Rennodex.Panel3 {
    /// <summary>
    /// The host builds this class once, passing in the configuration.
    /// </summary>
    public class Startup {
        public Startup(IConfiguration configuration) {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }
        private const string CorsPolicyName = "Panel3CorsPolycy";

        /// <summary>
        /// Returns before registering anything when CommandLine.Remote is set.
        /// </summary>
        public void ConfigureServices(IServiceCollection services) {
            if (CommandLine.Remote) {
                return;
            }

            // All records request and response headers and bodies as well as the request line.
            services.AddHttpLogging(opts => { opts.LoggingFields = HttpLoggingFields.All; });
            

            services.AddCors(o => {
                o.AddPolicy(CorsPolicyName, b => {
                    b.AllowAnyHeader();
                    b.AllowAnyMethod();
                    b.AllowCredentials();
                    b.SetIsOriginAllowed(s => true);
                });
            });

            // Adds the assembly that holds ModBusController as an application part, so that
            // MapControllers also exposes the controllers declared there.
            services.AddControllers()
                .PartManager.ApplicationParts.Add(
                    new Microsoft.AspNetCore.Mvc.ApplicationParts.AssemblyPart(typeof(ModBusController).Assembly));

            services.AddSignalR(o => {
                // The server closes a client's connection if it hears nothing from it for 60
                // seconds.
                o.ClientTimeoutInterval = TimeSpan.FromSeconds(60);
                o.EnableDetailedErrors = true;
                o.MaximumReceiveMessageSize = null;
            }).AddJsonProtocol(o => {
                var opt = o.PayloadSerializerOptions;
                opt.MaxDepth = 10000;
                // Lets NaN and the infinities pass as the strings "NaN", "Infinity" and
                // "-Infinity"; the default options throw on them.
                opt.NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals;
                // Null properties are left out of outgoing payloads, so clients must treat a
                // missing member as null.
                opt.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
                // A null policy keeps the C# property names as they are instead of SignalR's
                // default camelCase, so clients must use the same casing as the .NET types.
                opt.PropertyNamingPolicy = null;
                opt.DefaultBufferSize = Int32.MaxValue;
                // Accepts polymorphic metadata such as $type at any position inside an object, not
                // only as its first property.
                opt.AllowOutOfOrderMetadataProperties = true;
            });

            services.AddHttpContextAccessor();
            services.AddSignalRAuth();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env) {
            app.UseHttpLogging();
            
            // Read once; the switch inside UseEndpoints picks which hubs exist from this value.
            var mode = PanelActivator.WorkMode;
            if (CommandLine.Remote) return;

            if (env.IsDevelopment()) {
                app.UseDeveloperExceptionPage();
            }

            app.UseRouting();
            // Added after UseRouting, so RequestMiddleware can already see the endpoint chosen for
            // the request.
            app.UseMiddleware<RequestMiddleware>();
            app.UseAuthorization();
            app.UseAuthentication();
            // Stored statically for SignalRRequirement; the "as" cast yields null if no accessor
            // is registered, and AddHttpContextAccessor above registers one whenever this line is
            // reached.
            SignalRRequirement.HttpContextAccessor = app.ApplicationServices.GetService(typeof(IHttpContextAccessor)) as IHttpContextAccessor;

            // Kept in HubContextProvider so code outside the hub can send to ProfileManagerChannel
            // clients; AddSignalR registers this hub context.
            HubContextProvider.ProfileManagerChannel =
                app.ApplicationServices.GetService<Microsoft.AspNetCore.SignalR.IHubContext<ProfileManagerChannel>>();

            app.UseWebSockets ();

            app.UseEndpoints(endpoints => {
                endpoints.MapControllers();
                // Kept in HubContextProvider so code outside this delegate can reach the route
                // builder.
                HubContextProvider.EndpointRouteBuilder = endpoints;
                // Super and Main map the same four hubs, and RaspberryMain adds /raspberryFront to
                // them. Slave maps the instrument, ModBus and error hubs, and RaspberrySlave maps
                // a subset of these. Emulator and Player each map their own front hub. Every mode
                // that maps hubs includes /emergencyChannel.
                switch (mode) {
                    case ServerWorkMode.Super:
                        endpoints.MapHub<ProfileManagerChannel>("/profileManager");
                        endpoints.MapHub<ServiceChannel>("/service", o => { });
                        endpoints.MapHub<TunnelChannel>("/tunnel", o => { });
                        endpoints.MapHub<EmergencyChannel>("/emergencyChannel", o => { });
                        break;
                    case ServerWorkMode.Main:
                        endpoints.MapHub<ProfileManagerChannel>("/profileManager");
                        endpoints.MapHub<ServiceChannel>("/service", o => { });
                        endpoints.MapHub<TunnelChannel>("/tunnel", o => { });
                        endpoints.MapHub<EmergencyChannel>("/emergencyChannel", o => { });
                        break;
                    case ServerWorkMode.RaspberryMain:
                        endpoints.MapHub<ProfileManagerChannel>("/profileManager");
                        endpoints.MapHub<ServiceChannel>("/service", o => { });
                        endpoints.MapHub<TunnelChannel>("/tunnel", o => { });
                        endpoints.MapHub<EmergencyChannel>("/emergencyChannel", o => { });
                        endpoints.MapHub<RaspberryChannel>("/raspberryFront", o => { });

                        break;
                    case ServerWorkMode.Slave:
                        endpoints.MapHub<AggregatorChannel>("/aggregator", o => { });
                        endpoints.MapHub<AggregatorManagerChannel>("/aggregatorManager", o => { });
                        endpoints.MapHub<SchedulerChannel>("/scheduler", o => { });
                        endpoints.MapHub<MaintenanceChannel>("/maintenance", o => { });
                        endpoints.MapHub<MsdChannel>("/msd", o => { });
                        endpoints.MapHub<ServiceOperationsChannel>("/serviceOperations", o => { });
                        endpoints.MapHub<ModBusChannel>("/modBusChannel", o => { });
                        endpoints.MapHub<ModBusFrontChannel>("/modBusFront", o => { });
                        endpoints.MapHub<GlobalErrorFrontChannel>("/globalErrorFront", o => { });
                        endpoints.MapHub<EmergencyChannel>("/emergencyChannel", o => { });
                        endpoints.MapHub<AnalogTransmitterChannel>("/analogTransmitter", o => { });
                        break;
                    case ServerWorkMode.RaspberrySlave:
                        endpoints.MapHub<AggregatorChannel>("/aggregator", o => { });
                        endpoints.MapHub<AggregatorManagerChannel>("/aggregatorManager", o => { });
                        endpoints.MapHub<SchedulerChannel>("/scheduler", o => { });
                        endpoints.MapHub<MaintenanceChannel>("/maintenance", o => { });
                        endpoints.MapHub<MsdChannel>("/msd", o => { });
                        endpoints.MapHub<ServiceOperationsChannel>("/serviceOperations", o => { });
						endpoints.MapHub<EmergencyChannel>("/emergencyChannel", o => { });
						break;
                    case ServerWorkMode.Emulator:
                        endpoints.MapHub<EmulatorFrontChannel>("/emulatorFront", o => { });
                        endpoints.MapHub<EmergencyChannel>("/emergencyChannel", o => { });
                        break;
                    case ServerWorkMode.Player:
                        endpoints.MapHub<PlayerFrontChannel>("/playerFront", o => { });
                        endpoints.MapHub<EmergencyChannel>("/emergencyChannel", o => { });
                        break;
                    // Both modes map no hubs and serve only controllers and the site.
                    case ServerWorkMode.Unknown:
                    case ServerWorkMode.PowerMonitor:
                        break;
                    // UseEndpoints runs this delegate during Configure, so an unhandled
                    // ServerWorkMode value stops the host at startup; a new mode needs its own
                    // case here.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });

            // A request for a file that exists under Site/browser ends here; other requests pass
            // on to the next middleware.
            app.UseStaticFiles(new StaticFileOptions {
                FileProvider = new PhysicalFileProvider(
                    Path.Combine(PathHelper.GetAppFolder(), "Site", "browser")),
                RequestPath = ""
            });

            // Serves index.html for any request not handled above, so client-side routes such as
            // deep links load the single-page app.
            app.Use(async (HttpContext context, Func<Task> next) => {
                var uri = context.Request.GetDisplayUrl();
                context.Response.ContentType = "text/html; charset=utf-8";
                // The X-Original-URI header, when present, is taken as the path the client saw;
                // without it the base stays "/".
                var path = context.Request.Headers["X-Original-URI"].FirstOrDefault() ?? "/";
                var pos = path.IndexOfAny(new []{'?', '#'});
                if (pos >= 0) {
                    path = path.Substring(0, pos);
                }
                var suffix = context.Request.Path.Value ?? "";
                // Removes the part of the original path that this server saw as its own request
                // path, which leaves the prefix the site is mounted under. For example,
                // "/panel/settings?tab=2" with Request.Path "/settings" becomes "/panel/settings"
                // and then "/panel". A Path of "/" is skipped because of the Length check.
                if (suffix.Length > 1 && path.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) {
                    path = path.Substring(0, path.Length - suffix.Length);
                }
                // The base href must end in "/" so that relative asset URLs resolve inside the
                // prefix; the example above gives "/panel/".
                if (!path.EndsWith("/")) {
                    path += "/";
                }
                // Reads the file from disk on every such request, so edits to the site take effect
                // without a restart; a missing file makes ReadAllTextAsync throw.
                var content = await File.ReadAllTextAsync(GetSiteDirectory());
                // Only the exact text <base href="/"> is replaced; any other form of the tag in
                // index.html is left as it is.
                content = content.Replace("<base href=\"/\">", $"<base href=\"{path}\">");
                await context.Response.WriteAsync(content);
            });
            app.Use(async (HttpContext context, Func<Task> next) => {
                context.Response.StatusCode = 200;
            });

            app.Use(async (HttpContext context, Func<Task> next) => {
                context.Response.StatusCode = 404;
                await context.Response.WriteAsync(Resources.p404);
            });
        }
        
        

        /// <summary>
        /// Despite its name, returns the full path of index.html inside the application's
        /// Site/browser folder.
        /// </summary>
        private static string GetSiteDirectory() {
            return Path.Combine(PathHelper.GetAppFolder(), "Site", "browser", "index.html");
        }



        private async Task Echo(HttpContext context, WebSocket webSocket) {
            var buffer = new byte[1024 * 4];
            var result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), System.Threading.CancellationToken.None);

            while (!result.CloseStatus.HasValue) {
                await webSocket.SendAsync(new ArraySegment<byte>(buffer, 0, result.Count), result.MessageType, result.EndOfMessage, System.Threading.CancellationToken.None);

                result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), System.Threading.CancellationToken.None);
            }

            await webSocket.CloseAsync(result.CloseStatus.Value, result.CloseStatusDescription, System.Threading.CancellationToken.None);
        }
    }
}
