/*
 * Exposes overlay settings through IOverlaysService. GET returns all settings. The PUT actions
 * toggle every overlay, toggle one overlay by name, set one position for all overlays, and switch
 * the hardware-triggered flag. The async actions await inside their TimeAnalysis scope with
 * ConfigureAwait(true), so the scope covers the whole operation.
 */
using Microsoft.AspNetCore.Mvc;
using QuaraTix.Logging;
using QuaraTix.Models.Overlays;
using QuaraTix.Services.Overlays;
using System;
using System.Threading.Tasks;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [Route("[Controller]")]
    public class OverlaysController : ControllerBase
    {
        private readonly IOverlaysService _overlaysService;
        private readonly ILogger _logger;

        public OverlaysController(IOverlaysService overlaysService, ILogger logger)
        {
            _overlaysService = overlaysService ?? throw new ArgumentNullException(nameof(overlaysService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [HttpGet]
        public async Task<OverlaysSettings> Get()
        {
            using (_logger.TimeAnalysis())
                return await _overlaysService.GetAllOverlaysSettings().ConfigureAwait(true);
        }

        /// <summary>
        /// The hardware-triggered pair is synchronous and has no TimeAnalysis scope. Its setter
        /// reads the flag back after writing it.
        /// </summary>
        [HttpGet("isHardwareTriggeredEnabled")]
        public bool IsHardwareTriggeredEnabled()
        {
            return _overlaysService.IsHardwareTriggeredOverlayEnabled;
        }

        [HttpPut("isHardwareTriggeredEnabled/{isEnabled}")]
        public bool IsHardwareTriggeredEnabled(bool isEnabled)
        {
            _overlaysService.IsHardwareTriggeredOverlayEnabled = isEnabled;
            return _overlaysService.IsHardwareTriggeredOverlayEnabled;
        }

        /// <summary>
        /// Shares its name with the per-overlay action and is told apart by route. This one applies
        /// to every overlay.
        /// </summary>
        [HttpPut("isEnabled/{isEnabled}")]
        public async Task<ActionResult<bool>> SetEnabled(bool isEnabled)
        {
            using (_logger.TimeAnalysis())
                return await _overlaysService.SetAllOverlaysEnabled(isEnabled).ConfigureAwait(true);
        }

        /// <summary>
        /// overlayName is taken from the path as given and matched by the service.
        /// </summary>
        [HttpPut("{overlayName}/isEnabled/{isEnabled}")]
        public async Task<ActionResult<bool>> SetEnabled(string overlayName, bool isEnabled)
        {
            using (_logger.TimeAnalysis())
                return await _overlaysService.SetEnabled(overlayName, isEnabled).ConfigureAwait(true);
        }

        [HttpPut("position/{position}")]
        public async Task<ActionResult<int>> SetPosition(OverlayPosition position)
        {
            using (_logger.TimeAnalysis())
                return (int)await _overlaysService.SetAllOverlaysPosition(position).ConfigureAwait(true);
        }
    }
}
