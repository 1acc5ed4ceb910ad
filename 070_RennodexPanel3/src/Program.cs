/*
 * Starts the panel as a web host once activation succeeds. Main does Windows console setup, then
 * awaits PanelActivator.Run and exits if it returns false. Otherwise it builds the host from
 * CreateHostBuilder, which wires Startup into Kestrel on PanelActivator.ListenPort, adds systemd
 * integration and picks logging from CommandLine.ForceLog.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Console;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Rennodex.Panel3
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            if (System.Diagnostics.Debugger.IsAttached && OperatingSystem.IsWindows())
                ConsoleWindowHelper.Restore();

            if (OperatingSystem.IsWindows())
                ConsoleWindowHelper.DisableQuickEdit();

            // Activation has to finish before the host is built, because the Kestrel options read
            // PanelActivator.ListenPort later in that build.
            var init = await PanelActivator.Run();
            if (!init)
                return;

            try
            {
                // RunAsync returns only when the host shuts down. An exception from building or
                // running is logged here rather than rethrown.
                await CreateHostBuilder(args)
                    .Build()
                    .RunAsync();
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(Main), ex, "{7D4D217C-F01D-4071-B36B-3C97AB828050}");
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseSystemd()
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                    webBuilder.UseKestrel(options =>
                    {
                        // Setting the limit to long.MaxValue effectively removes Kestrel's request
                        // body size cap.
                        options.Limits.MaxRequestBodySize = long.MaxValue;
                        // If Listen throws, the error is logged and Kestrel configuration
                        // continues.
                        try
                        {
                            options.Listen(IPAddress.Any, PanelActivator.ListenPort);
                        }
                        catch (Exception ex)
                        {
                            EventsLogger.Error(nameof(Program), ex, "{6d2d64fc-c8b4-4f7e-91e2-50a8d4c78252}");
                        }

                        options.AddServerHeader = true;
                    });
                })
                .ConfigureLogging(logging =>
                {
                    // Without ForceLog, every logging provider is cleared, so no log output is
                    // produced.
                    if (!CommandLine.ForceLog)
                    {
                        logging.AddFilter("Microsoft", Microsoft.Extensions.Logging.LogLevel.None);
                        logging.ClearProviders();
                    }
                    else
                    {
                        // With ForceLog, Microsoft categories pass at Trace, and each entry goes
                        // to PanelLoggerProvider, a JSON console and a single-line timestamped
                        // console.
                        logging.AddFilter("Microsoft", Microsoft.Extensions.Logging.LogLevel.Trace);
                        logging.ClearProviders();
                        logging.AddProvider(new PanelLoggerProvider());
                        logging.AddJsonConsole((options) =>
                        {
                        });
                        logging.AddSimpleConsole((options) =>
                        {
                            options.SingleLine = true;
                            options.TimestampFormat = "[dd.MM.yyyy HH:mm:ss] ";
                        });
                    }
                });

    }
}
