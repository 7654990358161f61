/*
 * Exposes the target-device snoozable alert. GET returns the current alert from
 * ISnoozableAlertService, and PUT snoozes it. The controller takes no logger and uses no
 * TimeAnalysis scope.
 */
using Microsoft.AspNetCore.Mvc;
using QuaraTix.Models.SnoozableAlert;
using QuaraTix.Services.SnoozableAlert;
using System;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [Route("[Controller]")]
    public class SnoozableAlertController : ControllerBase
    {
        private readonly ISnoozableAlertService _snoozableAlertsService;

        public SnoozableAlertController(ISnoozableAlertService snoozableAlertsService)
        {
            _snoozableAlertsService = snoozableAlertsService ?? throw new ArgumentNullException(nameof(snoozableAlertsService));
        }

        [HttpGet("targetDeviceAlert")]
        public TargetDeviceSnoozableAlert GetTargetDeviceAlert()
        {
            return _snoozableAlertsService.GetTargetDeviceSnoozableAlert();
        }

        /// <summary>
        /// A void action, so ASP.NET Core answers with an empty 200 response after the service call
        /// returns.
        /// </summary>
        [HttpPut("snoozeTargetDeviceAlert")]
        public void SnoozeTargetDeviceAlert()
        {
            _snoozableAlertsService.SnoozeTargetDeviceAlert();
        }
    }
}
