/*
 * Fronts IFallbackService over HTTP. It handles three boolean toggles and one fallback device list
 * for each DeviceRole. Each PUT toggle writes the property and then reads it back, so the response
 * shows the service's state after the write and not the value that was sent. The list endpoints
 * come in pairs. The role-scoped form returns only that role's list, and the "InAll" form returns
 * every role's list as role/list pairs. A trailing destinationDeviceId is optional; when the
 * segment is omitted, null is passed to the service. Every action except the isEnabled pair runs
 * inside a TimeAnalysis scope.
 */
using Microsoft.AspNetCore.Mvc;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;
using QuaraTix.Services.Fallback;
using System;
using System.Collections.Generic;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [Route("[Controller]")]
    public class FallbackSettingsController : ControllerBase
    {
        private readonly IFallbackService _fallbackService;
        private readonly ILogger _logger;

        public FallbackSettingsController(IFallbackService fallbackService, ILogger logger)
        {
            _fallbackService = fallbackService ?? throw new ArgumentNullException(nameof(fallbackService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Unlike the other actions, the isEnabled pair runs without a TimeAnalysis scope.
        /// </summary>
        [HttpGet("isEnabled")]
        public bool IsEnabled()
        {
            return _fallbackService.IsEnabled;
        }

        /// <summary>
        /// Same method name as the GET. The overloads are told apart by verb and route, and the
        /// bool is bound from the path segment.
        /// </summary>
        [HttpPut("isEnabled/{isEnabled}")]
        public bool IsEnabled(bool isEnabled)
        {
            _fallbackService.IsEnabled = isEnabled;
            // Reads the property back instead of returning the argument, so the service's own
            // result is what the caller sees.
            return _fallbackService.IsEnabled;
        }

        [HttpGet("isWirelessTriggerEnabled")]
        public bool IsWirelessTriggerEnabled()
        {
            using (_logger.TimeAnalysis())
                return _fallbackService.IsWirelessTriggerEnabled;
        }

        [HttpPut("isWirelessTriggerEnabled/{isEnabled}")]
        public bool IsWirelessTriggerEnabled(bool isEnabled)
        {
            using (_logger.TimeAnalysis())
            {
                _fallbackService.IsWirelessTriggerEnabled = isEnabled;
                return _fallbackService.IsWirelessTriggerEnabled;
            }
        }

        [HttpGet("isFallbackOnRebootEnabled")]
        public bool IsFallbackOnRebootEnabled()
        {
            using (_logger.TimeAnalysis())
                return _fallbackService.IsFallbackOnRebootEnabled;
        }

        [HttpPut("isFallbackOnRebootEnabled/{isEnabled}")]
        public bool IsFallbackOnRebootEnabled(bool isEnabled)
        {
            using (_logger.TimeAnalysis())
            {
                _fallbackService.IsFallbackOnRebootEnabled = isEnabled;
                return _fallbackService.IsFallbackOnRebootEnabled;
            }
        }

        /// <summary>
        /// Each pair is keyed by DeviceRole, and its value is that role's list of
        /// ExtendedFallbackDeviceData.
        /// </summary>
        [HttpGet("lists")]
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> GetFallbackLists()
        {
            using (_logger.TimeAnalysis())
                return _fallbackService.GetFallbackDevices();
        }

        /// <summary>
        /// Affects one role only, and returns that role's list after the change.
        /// </summary>
        [HttpPut("excludeDevice/{role}/{deviceId}")]
        public IEnumerable<ExtendedFallbackDeviceData> ExcludeDevice(DeviceRole role, string deviceId)
        {
            using (_logger.TimeAnalysis())
                return _fallbackService.ExcludeDevice(role, deviceId);
        }

        /// <summary>
        /// The trailing segment is optional. Without it the C# default null reaches IncludeDevice,
        /// and the service decides what null means.
        /// </summary>
        [HttpPut("includeDevice/{role}/{sourceDeviceId}/{destinationDeviceId?}")]
        public IEnumerable<ExtendedFallbackDeviceData> IncludeDevice(DeviceRole role, string sourceDeviceId, string destinationDeviceId = null)
        {
            using (_logger.TimeAnalysis())
                return _fallbackService.IncludeDevice(role, sourceDeviceId, destinationDeviceId);
        }

        /// <summary>
        /// Applies to every role in one call, and returns the updated lists for all roles rather
        /// than a single list.
        /// </summary>
        [HttpPut("excludeDeviceFromAll/{deviceId}")]
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> ExcludeDeviceFromAll(string deviceId)
        {
            using (_logger.TimeAnalysis())
                return _fallbackService.ExcludeDeviceFromAll(deviceId);
        }

        [HttpPut("includeDeviceInAll/{sourceDeviceId}/{destinationDeviceId?}")]
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> IncludeDeviceInAll(string sourceDeviceId, string destinationDeviceId = null)
        {
            using (_logger.TimeAnalysis())
                return _fallbackService.IncludeDeviceInAll(sourceDeviceId, destinationDeviceId);
        }

        /// <summary>
        /// Returns only this role's list after the repositioning. The destination is optional here,
        /// as it is for IncludeDevice.
        /// </summary>
        [HttpPut("setDevicePosition/{role}/{sourceDeviceId}/{destinationDeviceId?}")]
        public IEnumerable<ExtendedFallbackDeviceData> SetDevicePosition(DeviceRole role, string sourceDeviceId, string destinationDeviceId = null)
        {
            using (_logger.TimeAnalysis())
                return _fallbackService.SetDevicePosition(role, sourceDeviceId, destinationDeviceId);
        }

        /// <summary>
        /// The all-roles form of SetDevicePosition, returning every role's list as role/list pairs.
        /// </summary>
        [HttpPut("setDevicePositionInAll/{sourceDeviceId}/{destinationDeviceId?}")]
        public IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> SetDevicePositionInAll(string sourceDeviceId, string destinationDeviceId = null)
        {
            using (_logger.TimeAnalysis())
                return _fallbackService.SetDevicePositionInAll(sourceDeviceId, destinationDeviceId);
        }
    }
}
