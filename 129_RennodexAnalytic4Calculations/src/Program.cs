/*
 * Builds and runs the web host with Startup's services and pipeline. Kestrel listens on all IPv4
 * addresses at the port given by a "port=N" argument, defaulting to 5000. Any exception that
 * escapes building or running the host is printed, and Main then returns normally.
 */
using System;
using System.Net;
using Rennodex.Analytic4.Calculations.Helpers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace Rennodex.Analytic4.Calculations
{
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                CreateHostBuilder(args).Build().Run();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder => { 
                    webBuilder.UseStartup<Startup>();
                    
                    webBuilder.UseKestrel(options =>
                    {
                        // long.MaxValue effectively removes Kestrel's request body size limit.
                        options.Limits.MaxRequestBodySize = long.MaxValue;
                        
                        try
                        {
                            // CommandLine.Port already returns 5000 when the argument is missing
                            // or not an integer; this check also turns zero or negative values
                            // into 5000, so "port=0" listens on 5000.
                            options.Listen(IPAddress.Any, CommandLine.Port > 0 ? CommandLine.Port : 5000);
                        }
                        catch (Exception e)
                        {
                            // A failure here is only printed, and configuration carries on without
                            // this listener.
                            Console.WriteLine(e.Message);
                        }
                      
                        options.AddServerHeader = true;
                    });
                    
                    
                });
    }
}
