using System;
using System.Diagnostics.CodeAnalysis;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using Microsoft.Owin;
using Microsoft.Owin.Hosting;
using Owin;
using Owin.WebSocket.Extensions;
using QuaraTix.Api.ExceptionHandlers;
using QuaraTix.Api.Models;
using QuaraTix.Api.WebSocketMiddleware;
using QuaraTix.IoC.UnityRegistration;
using QuaraTix.Logging;
using QuaraTix.Services.Interfaces;
using Unity;

namespace QuaraTix.Api
{
    /// <summary>
    /// Hosts the API. The address comes from configuration when one is set; otherwise a local port
    /// is tried until one binds.
    /// </summary>
    public static class Startup
    {
        /// <summary>
        /// Resolved once, when the type is first used, and shared by every StartServer call.
        /// </summary>
        private static readonly IUnityContainer _container = UnityRegistrationUtilities.GetConfiguredContainer();

        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "appBuilder's verified in the Configuration method")]
        public static WebServer StartServer()
        {
            IApplicationConfigurationService applicationConfigurationService =
                _container.Resolve<IApplicationConfigurationService>();

            ILogger logger = _container.Resolve<ILogger>();

            var webServer = new WebServer();

            string encryptedWebServerAddress = applicationConfigurationService.EncryptedWebServerAddress;
            // A configured address is used as given: there is no retry, and a failure to bind
            // propagates to the caller.
            if (!string.IsNullOrEmpty(encryptedWebServerAddress))
            {
                webServer.WebServerAddress = $"http://{encryptedWebServerAddress}";
                webServer.WebServerInstance = WebApp.Start(webServer.WebServerAddress, Configuration);
                logger.Information("Web App Listening on {0}", webServer.WebServerAddress);
            }
            else
            {
                int numTries = 0;
                int port = -1;

                // Stops at the first successful start, or after Constants.MAX_PORT_BIND_TRIES
                // attempts.
                while (webServer.WebServerInstance == null && numTries < Constants.MAX_PORT_BIND_TRIES)
                {
                    try
                    {
                        // Each attempt asks for a new port, so a failed bind is retried on a
                        // different port.
                        port = NetworkUtilities.GetAvailablePort();
                        webServer.WebServerAddress = $"http://localhost:{port}";
                        webServer.WebServerInstance = WebApp.Start(
                            webServer.WebServerAddress,
                            Configuration);
                    }
                    catch (Exception e)
                    {
                        logger.Error("Unable to bind to a port {0} because of {1}", port, e.Message);
                    }
                    finally
                    {
                        // Counted in finally, so attempts that throw still use up a try.
                        numTries++;
                    }
                }

                // port stays -1 only if no attempt obtained a port.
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
        public static void Configuration(IAppBuilder appBuilder)
        {
            // Checked first, so nothing is built for a null builder.
            if (appBuilder is null)
            {
                throw new ArgumentNullException(nameof(appBuilder), $"{nameof(appBuilder)} can't be null");
            }

            var unityResolver = new UnityDependencyResolver(UnityRegistrationUtilities.GetConfiguredContainer());

            var config = new HttpConfiguration
            {
                DependencyResolver = unityResolver
            };

            // Attribute routes are mapped before the convention route, so they take precedence.
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute(
                name: "SonarApi",
                routeTemplate: "{controller}/{id}",
                defaults: new { id = RouteParameter.Optional });
            // Swaps Web API's default unhandled-exception handling for the JSON 500 response.
            config.Services.Replace(typeof(IExceptionHandler), new GlobalExceptionHandler());

            // Registered first so that it wraps the socket route and Web API, and catches what
            // they let escape.
            appBuilder.Use<ExceptionHandlerMiddleware>();
            appBuilder.MapWebSocketRoute<OwinWebSocketConnection>("/sock", unityResolver);
            appBuilder.UseWebApi(config);

            var ctx = new OwinContext(appBuilder.Properties);
            var token = ctx.Get<System.Threading.CancellationToken>("host.OnAppDisposing");

            // A host that does not supply this key yields the default token, which equals None.
            // There is then nothing to dispose with.
            if (token != System.Threading.CancellationToken.None)
            {
                token.Register(
                    new Action(() =>
                    {
                        config.Dispose();
                    }));
            }
        }
    }
}
