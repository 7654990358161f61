/*
 * Holds the target device for one redirection, checks it before storing it, and pushes it into the
 * redirection engine. SetDeviceId validates and stores the id, then tracks an analytics event that
 * compares the previous and new device friendly names. ApplyClassicModeRedirection later reads the
 * stored id. Only if that device is still active does it pass the id to the subclass's
 * SetTargetDeviceId and enable or disable the engine entry for Id. Subclasses supply Id, the
 * required data flow, the analytics key and the way the target is written to the engine and
 * repository.
 */
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.Redirections.RedirectionEngines;
using System;

namespace QuaraTix.Services.Redirections.ClassicRedirections
{
    public abstract class ClassicRedirection : IClassicRedirection
    {
        protected readonly IAudioDevicesInformationService AudioDevicesInformationService;
        protected readonly IRedirectionEngine RedirectionEngine;
        protected readonly IAudioRepository AudioRepository;
        protected readonly ILogger Logger;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Empty means no target. ApplyClassicModeRedirection then clears the target and disables
        /// the redirection.
        /// </summary>
        protected string DeviceId = string.Empty;

        public abstract RedirectionId Id { get; }
        public abstract DeviceDataFlow TargetDataFlow { get; }
        public abstract string AnalyticId { get; }
        /// <summary>
        /// Friendly name of the target as of the last analytics event, kept so the next event can
        /// report the old and new names. It starts empty, so the first event reports an empty old
        /// name.
        /// </summary>
        private string _targetFriendlyName = string.Empty;

        /// <summary>
        /// Writes the id to the engine and any related settings. The base class calls it with an
        /// empty string to clear the target.
        /// </summary>
        protected abstract void SetTargetDeviceId(string deviceId);

        protected ClassicRedirection(IAudioDevicesInformationService audioDevicesInformationService,
            IAnalyticsService analyticsService,
            IRedirectionEngine redirectionEngine,
            IAudioRepository audioRepository,
            ILogger logger)
        {
            RedirectionEngine = redirectionEngine ?? throw new ArgumentNullException(nameof(redirectionEngine));
            AudioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            AudioRepository = audioRepository ?? throw new ArgumentNullException(nameof(audioRepository));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public string GetDeviceId()
        {
            return DeviceId;
        }

        public void SetDeviceId(string deviceId)
        {
            // Null is turned into empty, so passing null clears the target instead of failing.
            // Validation runs before the assignment, so a rejected id leaves the previous one in
            // place and sends no analytics.
            var value = deviceId ?? string.Empty;
            ValidateDeviceId(value);
            DeviceId = value;
            SendDeviceIdAnalytics();
        }

        public bool IsRunning()
        {
            return RedirectionEngine.IsRunning(Id);
        }

        public void ApplyClassicModeRedirection(bool isStarted)
        {
            try
            {
                // The aux output for this redirection is cleared on every call, whichever branch
                // follows, including the failure path.
                RedirectionEngine.SetAuxOutputDeviceId(Id, string.Empty);
                // A stored id whose device is no longer active is treated like no id: the target
                // is cleared and the redirection disabled even when isStarted is true.
                if (!string.IsNullOrEmpty(DeviceId) && AudioDevicesInformationService.GetActiveAudioDevice(DeviceId) != null)
                {
                    SetTargetDeviceId(DeviceId);
                    RedirectionEngine.SetEnabled(Id, isStarted);
                    Logger.Debug($"Target device set for {Id} - {DeviceId} - started {isStarted}");
                }
                else
                {
                    Logger.Debug($"Target device is not active for {Id} - {DeviceId} - started {isStarted}");
                    SetTargetDeviceId(string.Empty);
                    RedirectionEngine.SetEnabled(Id, false);
                }
            }
            catch (Exception e)
            {
                // Any failure leaves the redirection cleared and disabled, and the return skips
                // the final state log.
                Logger.Warning(e, $"Could not start redirection {Id}");
                SetTargetDeviceId(string.Empty);
                RedirectionEngine.SetEnabled(Id, false);
                return;
            }

            Logger.Debug($"{Id} enabled: {RedirectionEngine.IsEnabled(Id)} - running : {RedirectionEngine.IsRunning(Id)}");
        }

        public void SendDeviceIdAnalytics()
        {
            if (!string.IsNullOrEmpty(AnalyticId))
            {
                // The old name is read before the cache is overwritten. Switching from device A to
                // device B tracks A as old and B as new.
                var friendlyName = _targetFriendlyName;
                _targetFriendlyName = GetFriendlyName();
                _analyticsService.Track(AnalyticsEvent.CreateVadSettingsChangeEvent(Id.ToRepositoryId(), AnalyticId, friendlyName, _targetFriendlyName));
            }
        }

        /// <summary>
        /// Returns empty when there is no id or the device is not currently active, so an inactive
        /// target shows in analytics as an empty name.
        /// </summary>
        private string GetFriendlyName()
        {
            if (string.IsNullOrEmpty(DeviceId))
            {
                return string.Empty;
            }

            var audioDevice = AudioDevicesInformationService.GetActiveAudioDevice(DeviceId);
            return audioDevice == null ? string.Empty : audioDevice.FriendlyName;
        }

        public void ValidateDeviceId(string deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId), $"{Id} target device Id can't be null");
            }

            // Empty is allowed and means no target, so it skips every device check below.
            if (deviceId.Length == 0)
            {
                Logger.Debug($"target device id is empty for redirection {Id}");
                return;
            }

            var device = AudioDevicesInformationService.GetActiveAudioDevice(deviceId);
            if (device == null)
            {
                throw new ArgumentException("Cannot redirect to device, no device found with id '" + deviceId + "'", nameof(deviceId));
            }

            // Any device whose role is not None is rejected as a target.
            if (device.Role != DeviceRole.None)
            {
                throw new ArgumentException("Cannot redirect to vad '" + device.FriendlyName + "'", nameof(deviceId));
            }

            // For example, a Capture device given to a redirection whose TargetDataFlow is Render
            // fails here.
            if (device.DataFlow != TargetDataFlow)
            {
                throw new ArgumentException($"Cannot redirect to device '{device.FriendlyName}' with data flow '{device.DataFlow}' on {Id}", nameof(deviceId));
            }

            if (device.FWUpdateRequired)
            {
                throw new ArgumentException($"Target device '{device.FriendlyName}' requires a firmware update for redirection '{Id}'", nameof(deviceId));
            }
        }
    }
}
