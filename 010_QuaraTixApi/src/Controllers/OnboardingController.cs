/*
 * Reports and completes onboarding through IOnboardingService. GET wraps IsOnboardingFinished in a
 * small payload object. POST hands the device list from the body to FinishOnboarding and answers
 * 200. PUT configure calls ConfigureRedirections and answers 204.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Onboarding;
using QuaraTix.Services.Onboarding;
using System;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [Route("[Controller]")]
    public class OnboardingController : ControllerBase
    {
        private readonly IOnboardingService _onboardingService;
        private readonly ILogger _logger;
        public OnboardingController(IOnboardingService onboardingService, ILogger logger)
        {
            // Unlike the logger, the service is not null-checked here, so a null service fails
            // only when an action uses it.
            _onboardingService = onboardingService;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Response shape for GET, so the client receives an object with a Finished field rather
        /// than a bare boolean.
        /// </summary>
        public class OnBoardingPayload
        {
            [JsonProperty]
            public bool Finished { get; set; }
        }

        [HttpGet]
        public OnBoardingPayload Get()
        {
            using (_logger.TimeAnalysis())
                return new OnBoardingPayload
                {
                    Finished = _onboardingService.IsOnboardingFinished()
                };
        }

        [HttpPost]
        public OkResult Post([FromBody] OnboardingDevices devices)
        {
            using (_logger.TimeAnalysis())
            {
                // The null-conditional means a null body passes null as the device list instead of
                // throwing in this controller.
                _onboardingService.FinishOnboarding(devices?.Devices);
                return Ok();
            }
        }

        [HttpPut("configure")]
        public NoContentResult Configure()
        {
            using (_logger.TimeAnalysis())
            {
                _onboardingService.ConfigureRedirections();
                return NoContent();
            }
        }
    }
}
