/*
 * Exposes the device-output settings over HTTP by passing each request to the injected
 * IDeviceOutService and returning its answer. The controller keeps no state beyond the two
 * injected references. Every action runs inside a disposable scope from _logger.TimeAnalysis(),
 * which is disposed when the action returns. The audio-path actions return the service's Feature
 * as a JSON-encoded string. The volume and mute actions return the raw float or bool that the
 * service reports.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Features;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.DeviceOut;
using System;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [Route("[Controller]")]
    public class DeviceOutController : ControllerBase
    {
        private readonly IDeviceOutService _deviceOutService;
        private readonly ILogger _logger;
        public DeviceOutController(IDeviceOutService deviceOutService, ILogger logger)
        {
            // Null guards make a missing dependency fail when the controller is constructed rather
            // than on the first request.
            _deviceOutService = deviceOutService ?? throw new ArgumentNullException(nameof(deviceOutService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [HttpGet]
        public DeviceOutData Get()
        {
            using (_logger.TimeAnalysis())
                return _deviceOutService.Data;
        }

        [HttpGet("audioPath")]
        public string GetAudioPath()
        {
            using (_logger.TimeAnalysis())
            {
                var feature = _deviceOutService.GetDeviceOut();
                // Serializing a string with JsonConvert wraps it in quotes and escapes it, so the
                // body is a JSON string literal and not bare text.
                return JsonConvert.SerializeObject(feature.ToString());
            }
        }

        [HttpPut("audioPath/{feature}")]
        public string SetAudioPath(Feature feature)
        {
            using (_logger.TimeAnalysis())
            {
                var result = _deviceOutService.SetDeviceOut(feature);
                // The result is the Feature returned by SetDeviceOut and not the requested one,
                // encoded the same way as in GetAudioPath.
                return JsonConvert.SerializeObject(result.ToString());
            }
        }

        [HttpGet("volume/{feature}")]
        public float GetVolume(Feature feature)
        {
            using (_logger.TimeAnalysis())
                return _deviceOutService.GetDeviceOutVolume(feature);
        }

        [HttpGet("mute/{feature}")]
        public bool GetMute(Feature feature)
        {
            using (_logger.TimeAnalysis())
                return _deviceOutService.GetDeviceOutMute(feature);
        }

        /// <summary>
        /// The volume comes from the route as a float, and the response is the service's return
        /// value rather than an echo of the input.
        /// </summary>
        [HttpPut("volume/{feature}/{volume}")]
        public float SetVolume(Feature feature, float volume)
        {
            using (_logger.TimeAnalysis())
                return _deviceOutService.SetDeviceOutVolume(feature, volume);
        }

        [HttpPut("mute/{feature}/{mute}")]
        public bool SetMute(Feature feature, bool mute)
        {
            using (_logger.TimeAnalysis())
                return _deviceOutService.SetDeviceOutMute(feature, mute);
        }
    }
}
