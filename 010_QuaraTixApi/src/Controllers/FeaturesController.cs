/*
 * Reads and toggles features through IFeatureService. A plain GET returns the enabled features, a
 * GET with a feature returns that one feature, and /development returns the service's
 * DevelopmentFlags outside any TimeAnalysis scope. A single action serves both PUT routes to
 * enable or disable a feature.
 */
using Microsoft.AspNetCore.Mvc;
using QuaraTix.Logging;
using QuaraTix.Models.Features;
using QuaraTix.Services.Features;
using System;
using System.Collections.Generic;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [Route("[Controller]")]
    public class FeaturesController : ControllerBase
    {
        private readonly IFeatureService _exclusiveFeatureService;
        private readonly ILogger _logger;
        public FeaturesController(IFeatureService exclusiveFeatureService, ILogger logger)
        {
            _exclusiveFeatureService = exclusiveFeatureService ?? throw new ArgumentNullException(nameof(exclusiveFeatureService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [HttpGet("development")]
        public IEnumerable<FeatureData> GetDevelopmentFlags()
        {
            return _exclusiveFeatureService.DevelopmentFlags;
        }

        [HttpGet]
        public IEnumerable<FeatureData> Get()
        {
            using (_logger.TimeAnalysis())
                return _exclusiveFeatureService.EnabledFeatures;
        }

        [HttpGet("{feature}")]
        public FeatureData Get(Feature feature)
        {
            using (_logger.TimeAnalysis())
                return _exclusiveFeatureService.GetFeature(feature);
        }

        /// <summary>
        /// Two routes share one action. PUT /Features/{feature} takes the default isEnabled = true
        /// and so enables the feature, while the longer route sets the given value.
        /// </summary>
        [HttpPut("{feature}/isEnabled/{isEnabled}")]
        [HttpPut("{feature}")]
        public OkResult SetIsEnabled(Feature? feature, bool isEnabled = true)
        {
            using (_logger.TimeAnalysis())
            {
                // A null feature skips the service call entirely, but the action still answers 200
                // OK.
                if (feature != null)
                    _exclusiveFeatureService.SetIsEnabled(feature.Value, isEnabled);
                return Ok();
            }
        }
    }
}
