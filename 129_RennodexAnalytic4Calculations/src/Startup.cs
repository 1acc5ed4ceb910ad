/*
 * Registers MVC controllers and a named CORS policy, then builds the request pipeline. The
 * pipeline adds a developer exception page in Development, then CORS, routing, authorization, and
 * finally the controller endpoints. The policy accepts any origin, method and header, with
 * credentials.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Rennodex.Analytic4.Calculations
{
    /// <summary>
    /// класс стартового конфига.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// конструктор.
        /// </summary>
        /// <param name="configuration">конфигурация.</param>
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Конфигурация.
        /// </summary>
        public IConfiguration Configuration { get; }

        /// <summary>
        /// Конфигурация сервисов.
        /// </summary>
        /// <param name="services">сервисы</param>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            services.AddCors(
                o =>
                {
                    o.AddPolicy("A4CalcsCorsPolicy",
                        builder =>
                        {
                            // The CORS library refuses AllowAnyOrigin together with
                            // AllowCredentials; a predicate that accepts every origin makes the
                            // response echo the caller's origin instead.
                            builder.AllowAnyMethod()
                                .AllowAnyHeader()
                                .AllowCredentials()
                                .SetIsOriginAllowed(h => true);
                        });
                });

            services.AddControllers();
        }

        /// <summary>
        /// Конфигурация приложения.
        /// </summary>
        /// <param name="app">приложение.</param>
        /// <param name="env">среда.</param>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // The named policy runs as middleware on every request, including preflight OPTIONS
            // requests, before any endpoint is chosen.
            app.UseCors("A4CalcsCorsPolicy");

            app.UseRouting();
            // Authorization must sit between UseRouting and UseEndpoints so that it can see the
            // endpoint that routing selected.
            app.UseAuthorization();

            // MapControllers uses attribute routes only, so the controllers are reached at
            // /Download and /Info through their [Route("[controller]")] attributes.
            app.UseEndpoints(endpoints => { endpoints.MapControllers(); });
        }
    }
}
