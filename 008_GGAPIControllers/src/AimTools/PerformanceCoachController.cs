/*
 * Serves the performance coach configuration over HTTP at a single path. GET returns whatever the
 * injected service reports. PUT checks model state and the body, copies the two fields into a new
 * config for the service, then answers by running the GET action.
 */
using GG.API.Models;
using GG.Models.AimTools.PerformanceCoach;
using GG.Models.InputLib;
using GG.Services.AimTools.PerformanceCoach;
using Microsoft.AspNetCore.Mvc;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace GG.API.Controllers.AimTools
{
    [Route("/v1/aimTools/performanceCoach/config")]
    public class PerformanceCoachController : ControllerBase
    {
        private readonly IPerformanceCoachService _performanceCoachService;

        public PerformanceCoachController(IPerformanceCoachService performanceCoachService)
        {
            _performanceCoachService = performanceCoachService ?? throw new ArgumentNullException(nameof(performanceCoachService));
        }

        [HttpGet]
        public IActionResult Get()
        {
            PerformanceCoachConfig config = _performanceCoachService.GetConfig();
            return Ok(config);
        }

        [HttpPut]
        public IActionResult Put([FromBody] UpsertPerformanceCoachConfigRequest body)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            if (body == null)
                return BadRequest(new ErrorResponse { Error = "Request body is required." });

            _performanceCoachService.UpdateConfig(new PerformanceCoachConfig
            {
                Enabled = body.Enabled,
                Shortcut = body.Shortcut,
            });

            // Answering through Get means the response shows the config as the service holds it
            // after the update, not an echo of the request.
            return Get();
        }

        /// <summary>
        /// Request body for PUT; both properties are marked required and map to the JSON names
        /// enabled and shortcut.
        /// </summary>
        public record UpsertPerformanceCoachConfigRequest
        {
            [JsonPropertyName("enabled")]
            public required bool Enabled { get; set; }

            [JsonPropertyName("shortcut")]
            public required ComboTrigger Shortcut { get; set; }
        }
    }
}
