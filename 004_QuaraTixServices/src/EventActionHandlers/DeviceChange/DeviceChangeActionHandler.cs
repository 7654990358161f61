/*
 * Asks the fallback service to switch the device for a role to the next or previous one, then
 * raises an on-screen overlay and an analytics event. Both public methods share one path:
 * ValidateAction gates the request, the fallback service performs the switch, and only a non-null
 * result leads to the overlay and tracking calls. There is no exception handling or locking here,
 * so failures from the services reach the caller.
 */
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Overlays;
using OverlayEvent = QuaraTix.Models.Overlays.OverlayEvent;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.Fallback;
using QuaraTix.Services.Mode;
using QuaraTix.Services.Overlays;
using QuaraTix.Services.SonarDevices;
using System;

namespace QuaraTix.Services.EventActionHandlers.DeviceChange
{
    public class DeviceChangeActionHandler : IDeviceChangeActionHandler
    {
        /// <summary>
        /// Event type strings sent to analytics to tell the two directions apart.
        /// </summary>
        private const string DeviceChangeNext = "Next";
        private const string DeviceChangePrevious = "Previous";

        private readonly IFallbackService _fallbackService;
        private readonly IModeService _modeService;
        private readonly IAnalyticsService _analyticsService;
        private readonly ISonarDeviceService _sonarDeviceService;
        private readonly IOverlaysService _overlaysService;

        public DeviceChangeActionHandler(IFallbackService fallbackService, IModeService modeService, IAnalyticsService analyticsService, ISonarDeviceService sonarDeviceService, IOverlaysService overlaysService)
        {
            _fallbackService = fallbackService ?? throw new ArgumentNullException(nameof(fallbackService));
            _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _sonarDeviceService = sonarDeviceService ?? throw new ArgumentNullException(nameof(sonarDeviceService));
            _overlaysService = overlaysService ?? throw new ArgumentNullException(nameof(overlaysService));
        }

        public void SetNextDevice(DeviceRole role, ActionSource source)
        {
            if (ValidateAction(role))
            {
                var fallbackData = _fallbackService.SetNextDevice(role);
                // On a null result neither the overlay nor the analytics event is produced;
                // otherwise the result's Label goes into the overlay.
                if (fallbackData != null)
                {
                    _overlaysService.AddOverlayEvent(new OverlayEvent.DeviceChangeOverlayEvent(role, OverlayDeviceChangeDirection.Next, fallbackData.Label, source));
                    TrackEvent(DeviceChangeNext, role, source, _modeService.ModeId);
                }
            }
        }

        /// <summary>
        /// Mirrors SetNextDevice and differs only in the fallback call, the overlay direction and
        /// the analytics string.
        /// </summary>
        public void SetPreviousDevice(DeviceRole role, ActionSource source)
        {
            if (ValidateAction(role))
            {
                var fallbackData = _fallbackService.SetPreviousDevice(role);
                if (fallbackData != null)
                {
                    _overlaysService.AddOverlayEvent(new OverlayEvent.DeviceChangeOverlayEvent(role, OverlayDeviceChangeDirection.Previous, fallbackData.Label, source));
                    TrackEvent(DeviceChangePrevious, role, source, _modeService.ModeId);
                }
            }
        }

        /// <summary>
        /// Device changes are refused while the mode is Stream. Otherwise, None and Stream roles
        /// are refused, ChatCapture needs both its render and capture sides enabled, and every
        /// other role needs only its render side enabled. Example: ChatCapture with render enabled
        /// but capture disabled returns false, so no switch is attempted.
        /// </summary>
        private bool ValidateAction(DeviceRole role)
        {
            var validAction = _modeService.ModeId != ModeId.Stream;
            if (validAction)
            {
                validAction = role switch
                {
                    DeviceRole.None or DeviceRole.Stream => false,
                    DeviceRole.ChatCapture => _sonarDeviceService.IsEnabled(role, DeviceDataFlow.Render) && _sonarDeviceService.IsEnabled(role, DeviceDataFlow.Capture),
                    _ => _sonarDeviceService.IsEnabled(role, DeviceDataFlow.Render),
                };
            }

            return validAction;
        }

        /// <summary>
        /// Wraps the direction string, role, source and the mode read at call time into a
        /// device-changed analytics event.
        /// </summary>
        private void TrackEvent(string type, DeviceRole role, ActionSource source, ModeId mode)
        {
            _analyticsService.Track(AnalyticsEvent.CreateDeviceChangedEvent(type, role, source, mode));
        }
    }
}
