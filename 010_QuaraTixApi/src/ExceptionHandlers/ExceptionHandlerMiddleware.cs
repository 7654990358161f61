/*
 * Wraps every later OWIN component in a try/catch: an exception that escapes the rest of the
 * pipeline is logged and answered with a 500 whose JSON body carries only a fixed generic message,
 * never the exception text. The logger comes from a Unity container shared by all instances.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.Owin;
using Newtonsoft.Json;
using QuaraTix.IoC.UnityRegistration;
using QuaraTix.Logging;
using Unity;

namespace QuaraTix.Api.ExceptionHandlers
{
    public class ExceptionHandlerMiddleware : OwinMiddleware
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Static, so the container is configured once for the type and shared by every instance.
        /// </summary>
        private static readonly IUnityContainer _container = UnityRegistrationUtilities.GetConfiguredContainer();

        public ExceptionHandlerMiddleware(OwinMiddleware next) : base(next)
        {
            _logger = _container.Resolve<ILogger>();
        }

        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "ValdiateParameters validates that context isn't null")]
        public override async Task Invoke(IOwinContext context)
        {
            // Runs before the try, so a null context throws ArgumentNullException to the caller
            // instead of becoming a 500 answer.
            ValidateParameters(context);
            try
            {
                await Next.Invoke(context).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                _logger.Error(e, "There was a uncaught middleware exception");
                string contents = JsonConvert.SerializeObject(
                    new ErrorMessage("There was an error during the request."));

                // Status, reason and content type are set before WriteAsync, since headers go out
                // with the first body bytes.
                context.Response.StatusCode = 500;
                context.Response.ReasonPhrase = "Internal Server Error";
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(contents).ConfigureAwait(true);
            }
        }

        [SuppressMessage(
            category: "Microsoft.Design",
            checkId: "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "context verified")]
        private static void ValidateParameters(IOwinContext context)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context), $"{nameof(context)} can't be null");
            }
        }
    }
}
