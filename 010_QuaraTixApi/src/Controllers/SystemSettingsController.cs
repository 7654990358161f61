/*
 * Exposes one POST endpoint that passes a setting id to the setting service's Show operation
 * inside a logger timing scope, then answers 204 No Content with no body.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using QuaraTix.Models.SystemSettings;
using QuaraTix.Logging;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Api.Controllers
{
    /// <summary>
    /// The [Controller] token resolves to "SystemSettings", so the action is reached at
    /// SystemSettings/{id}/show.
    /// </summary>
    [Route("[Controller]")]
    public class SystemSettingsController : ControllerBase
    {
        private readonly ISystemSettingService _systemSettingService;
        private readonly ILogger _logger;

        public SystemSettingsController(ISystemSettingService systemSettingService, ILogger logger)
        {
            _systemSettingService = systemSettingService ?? throw new ArgumentNullException(nameof(systemSettingService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [HttpPost("{id}/show")]
        public NoContentResult Show(SystemSettingId id)
        {
            // The scope is disposed after the service call and the result are done, so the timing
            // covers the whole call.
            using (_logger.TimeAnalysis())
            {
                _systemSettingService.Show(id);
                return NoContent();
            }            
        }
    }
}
