using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;

namespace QuaraTix.Api.ActionFilters
{
    /// <summary>
    /// Provides an attribute to decorate a controller or action method to give an HTTP 400 Bad Request response
    /// in the event of a <see cref="System.Web.Http.ModelBinding.ModelState"/> not being valid.
    /// </summary>
    public class ValidateModelAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Sets an Http Bad Request response if the model being posted in not valid.
        /// </summary>
        /// <param name="actionContext">The context of the action called containing information about the request.</param>
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            if (actionContext is null)
            {
                // A null context sets no response, so the action still runs.
                return;
            }

            if (!actionContext.ModelState.IsValid)
            {
                // Setting Response skips the action. The body lists the model state errors.
                actionContext.Response = actionContext.Request.CreateErrorResponse(
                    HttpStatusCode.BadRequest,
                    actionContext.ModelState);
            }
        }
    }
}
