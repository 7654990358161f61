/*
 * Exposes three POST endpoints under /universalTriggers that forward to the injected deployment
 * service: clearing the universal triggers, adding a list, and removing a list. Each action maps a
 * false result from the service to a 500 with an error body and otherwise returns 200 with no
 * content. Add and Remove first check the list for null and the model state, and they throw on
 * failure. No catch in this class turns those exceptions into a response.
 */
using GG.API.Models;
using GG.Models.InputLib;
using GG.Services.InputLib.Deployment;
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers
{
    /// <summary>
    /// Expoing the API to manage the UniversalTriggers service
    /// </summary>
    [Route("/universalTriggers")]
    public class UniversalTriggersController : ControllerBase
    {
        private readonly IInputLibDeploymentService _inputLibDeploymentService;

        public UniversalTriggersController(IInputLibDeploymentService inputLibDeploymentService)
        {
            _inputLibDeploymentService = inputLibDeploymentService ?? throw new ArgumentNullException(nameof(inputLibDeploymentService));
        }

        /// <summary>
        /// Api that handles clearing the UniversalTriggers
        /// </summary>
        [Route("clear")]
        [HttpPost]
        public IActionResult Clear()
        {
            // Clear takes no body, so there is nothing to validate before calling the service.
            if (!_inputLibDeploymentService.ClearUniversalTriggers())
            {
                ErrorResponse response = new ErrorResponse
                {
                    Error = $"Error clearing UniversalTriggers"
                };

                return StatusCode(StatusCodes.Status500InternalServerError, response);
            }

            return Ok();
        }

        /// <summary>
        /// // Api that handles adding a UniversalTrigger
        /// </summary>
        [Route("add")]
        [HttpPost]
        public IActionResult Add([FromBody] IList<UniversalTrigger> universalTriggers)
        {
            // An empty list is not rejected here; it is passed to the service as is.
            ArgumentNullException.ThrowIfNull(universalTriggers, nameof(universalTriggers));

            if (!ModelState.IsValid)
            {
                throw new ArgumentException("Invalid data in UniversalTriggers Add API");
            }

            if (!_inputLibDeploymentService.AddUniversalTriggers(universalTriggers))
            {
                ErrorResponse response = new ErrorResponse
                {
                    Error = $"Error adding UniversalTriggers"
                };

                return StatusCode(StatusCodes.Status500InternalServerError, response);
            }

            return Ok();
        }

        /// <summary>
        /// // Api that handles removing a UniversalTrigger
        /// </summary>
        [Route("remove")]
        [HttpPost]
        public IActionResult Remove([FromBody] IList<UniversalTrigger> universalTriggers)
        {
            // Same validation order as Add: null list, then model state, then the service call.
            ArgumentNullException.ThrowIfNull(universalTriggers, nameof(universalTriggers));

            if (!ModelState.IsValid)
            {
                throw new ArgumentException("Invalid data in UniversalTriggers Remove API");
            }

            // Only the service's bool result is used; which triggers were removed is not reported
            // back.
            if (!_inputLibDeploymentService.RemoveUniversalTriggers(universalTriggers))
            {
                ErrorResponse response = new ErrorResponse
                {
                    Error = $"Error removing UniversalTriggers"
                };

                return StatusCode(StatusCodes.Status500InternalServerError, response);
            }

            return Ok();
        }
    }
}
