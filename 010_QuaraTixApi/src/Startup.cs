/*
 * Builds and starts the self-hosted ASP.NET Core web server from the caller's service
 * registrations. Build copies the registrations, adds controllers with Json.NET and a default
 * TimeProvider, and runs Configuration to set up the pipeline. StartServer then resolves the
 * configuration service and logger and starts the app, either on the configured address or on a
 * local port found by retrying. The started application becomes the WebServer's instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using QuaraTix.Api.Controllers;
using QuaraTix.Api.Middleware;
using QuaraTix.Api.Models;
using QuaraTix.Services.ApplicationConfiguration;
using ILogger = QuaraTix.Logging.ILogger;

namespace QuaraTix.Api
{
    public static class Startup
    {
        /// <summary>
        /// The services are the program's registrations; the web application built from them is
        /// the container every later step resolves from (its WebServerInstance).
        /// </summary>
        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "services are verified in the Build method")]
        public static WebServer StartServer(IServiceCollection services)
        {
            // Built before any address is chosen so the configuration service and logger can be
            // resolved; the first start attempt reuses this instance.
            var app = Build(services);

            IApplicationConfigurationService applicationConfigurationService =
                app.Services.GetRequiredService<IApplicationConfigurationService>();

            ILogger logger = app.Services.GetRequiredService<ILogger>();

            var webServer = new WebServer();

            string encryptedWebServerAddress = applicationConfigurationService.EncryptedWebServerAddress;
            if (!string.IsNullOrEmpty(encryptedWebServerAddress))
            {
                webServer.WebServerAddress = $"http://{encryptedWebServerAddress}";
                webServer.WebServerInstance = Start(app, webServer.WebServerAddress);
                logger.Information("Web App Listening on {0}", webServer.WebServerAddress);
            }
            else
            {
                int numTries = 0;
                // Stays -1 only if no port was ever obtained.
                int port = -1;

                // Ends on the first successful start or after MAX_PORT_BIND_TRIES attempts,
                // whichever comes first.
                while (webServer.WebServerInstance == null && numTries < Constants.MAX_PORT_BIND_TRIES)
                {
                    try
                    {
                        // Each attempt asks for a new port, so a failed bind is retried on a
                        // different port; a host that failed to start can't start again, so the
                        // retry gets a new one.
                        port = NetworkUtilities.GetAvailablePort();
                        webServer.WebServerAddress = $"http://localhost:{port}";
                        // Rebuilds only after a failed attempt has disposed and cleared the
                        // previous instance.
                        app ??= Build(services);
                        webServer.WebServerInstance = Start(app, webServer.WebServerAddress);
                    }
                    catch (Exception e)
                    {
                        logger.Error("Unable to bind to a port {0} because of {1}", port, e.Message);
                        // Disposed synchronously; the null check covers a Build that threw before
                        // app was assigned.
                        app?.DisposeAsync().AsTask().GetAwaiter().GetResult();
                        app = null;
                    }
                    finally
                    {
                        // Counts every attempt, successful or not.
                        numTries++;
                    }
                }

                if (port != -1)
                {
                    logger.Information("Web App Listening on {port}", port);
                }
            }

            return webServer;
        }

        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "ValidateParameters verifies the params.")]
        public static void Configuration(WebApplication app)
        {
            if (app is null)
            {
                throw new ArgumentNullException(nameof(app), $"{nameof(app)} can't be null");
            }

            // Registered first so that it wraps the socket route and the controllers, and turns
            // what they let escape into ErrorController's JSON answer.
            app.UseExceptionHandler(ErrorController.Route);
            // Enabled ahead of the rate middleware and the controllers so that WebSocket upgrade
            // requests reaching them can be accepted.
            app.UseWebSockets();
            app.UseMiddleware<RateObservationMiddleware>();
            app.MapControllers();
        }

        private static WebApplication Build(IServiceCollection services)
        {
            ArgumentNullException.ThrowIfNull(services);

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(Startup).Assembly.GetName().Name
            });
            // Drops the builder's default logging providers before the caller's registrations are
            // copied in.
            builder.Logging.ClearProviders();

            foreach (var service in services)
            {
                // Descriptors are added unchanged, so a service registered twice in the input
                // stays registered twice.
                builder.Services.Add(service);
            }

            // The models carry Json.NET attributes, and config data are JObjects.
            builder.Services.AddControllers()
                .AddApplicationPart(typeof(ErrorController).Assembly)
                .AddNewtonsoftJson();
            // TryAdd keeps a TimeProvider the caller already registered; otherwise the system
            // clock is used.
            builder.Services.TryAddSingleton(TimeProvider.System);

            var app = builder.Build();
            // Configuring here means every instance Build returns is ready to start.
            Configuration(app);
            return app;
        }

        private static WebApplication Start(WebApplication app, string address)
        {
            app.Urls.Add(address);
            // Blocks until the server is listening; a bind failure surfaces here as an exception,
            // which StartServer's retry loop catches.
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }
    }
}
