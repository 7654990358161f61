/*
 * Supplies the data behind the heartbeat. It reads and writes the last heartbeat timestamp in the
 * key-value store under one fixed key, and builds the dictionaries of analytics properties that go
 * into the event. Device status comes from the audio-device information service and the fallback
 * flags from the fallback service. Usage counters are read and reset through the usages
 * repository. Reading the timestamp blocks and retries while the store returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using QuaraTix.Logging;
using QuaraTix.Models.AppsRoutingUsages;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.KeysValues;
using QuaraTix.Models.VadUsages;
using QuaraTix.Services.AudioDeviceRouting.Repository;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Fallback;
using QuaraTix.Services.Heartbeat.Repository.Usages;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.SonarDevices.Repositories;

namespace QuaraTix.Services.Heartbeat.Repository
{
    public class HeartbeatRepository : IHeartbeatRepository
    {
        private const string HeartbeatKey = "HEART_BEAT";
        /// <summary>
        /// Wait between reads of the heartbeat key while it is missing.
        /// </summary>
        private static readonly TimeSpan _retryInterval = TimeSpan.FromSeconds(1);

        private const string GameVadUsageAnalyticsName = "game";
        private const string ChatRenderVadUsageAnalyticsName = "chat_render";
        private const string ChatCaptureVadUsageAnalyticsName = "chat_capture";
        private const string ChatCaptureRenderEndpointVadUsageAnalyticsName = "chat_capture_render_endpoint";
        private const string StreamVadRenderEndpointVadUsageAnalyticsName = "stream_render_endpoint";
        private const string StreamVadCaptureEndpointVadUsageAnalyticsName = "stream_capture_endpoint";
        private const string MediaVadUsageAnalyticsName = "media";
        private const string AuxVadUsageAnalyticsName = "aux";
        private const string FallbackEnabledName = "is_fallback_enabled";
        private const string FallbackWirelessEnabledName = "is_wireless_fallback_enabled";
        private const string FallbackOnRebootEnabledName = "is_fallback_on_reboot_enabled";
        /// <summary>
        /// Status values stored per device analytics name in the status properties.
        /// </summary>
        private const string Defaulted = "Defaulted";
        private const string Activated = "Activated";
        private const string Disabled = "Disabled";
        /// <summary>
        /// Counts retries after the first read, so there are up to eleven reads and about ten
        /// seconds of blocking before giving up.
        /// </summary>
        private const int MaxRetry = 10;

        private readonly IKeyValueService _keyValueService;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IFallbackService _fallbackService;
        private readonly IUsagesRepository _usagesRepository;
        private readonly ILogger _logger;

        public HeartbeatRepository(
            IKeyValueService keyValueService,
            IAudioDevicesInformationService audioDevicesInformationService,
            IFallbackService fallbackService,
            IUsagesRepository usagesRepository,
            ILogger logger)
        {
            _keyValueService = keyValueService ??
                               throw new ArgumentNullException(nameof(keyValueService));
            _audioDevicesInformationService = audioDevicesInformationService ??
                                              throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _fallbackService = fallbackService ??
                               throw new ArgumentNullException(nameof(fallbackService));
            _usagesRepository = usagesRepository ??
                                throw new ArgumentNullException(nameof(usagesRepository));
            _logger = logger ??
                      throw new ArgumentNullException(nameof(logger));
        }

        public DateTime? GetLastHeartbeatDate()
        {
            var retry = 0;
            var oldHeartbeat = _keyValueService.GetSetting(HeartbeatKey);
            while (oldHeartbeat == null && retry < MaxRetry)
            {
                // Blocks the calling thread for each one-second wait, including the thread that
                // calls HeartbeatService.Start.
                Task.Delay(_retryInterval).Wait();
                oldHeartbeat = _keyValueService.GetSetting(HeartbeatKey);
                retry++;
            }

            if (oldHeartbeat == null)
            {
                _logger.Error("Unable to send heartbeat because DB is not available");
                return null;
            }

            // The value is expected in the round-trip format written by UpdateLastHeartbeatDate.
            // Text that Parse cannot read throws FormatException to the caller.
            return DateTime.Parse(oldHeartbeat.Value, CultureInfo.InvariantCulture);
        }

        public void UpdateLastHeartbeatDate(DateTime heartbeat)
        {
            // Converted to UTC and written in the round-trip "o" format, which keeps the UTC
            // designator so that parsing restores the same instant. A value already in UTC is
            // unchanged by the conversion.
            var value = heartbeat
                .ToUniversalTime()
                .ToString("o", CultureInfo.InvariantCulture);

            _keyValueService.Update(HeartbeatKey, value);
        }

        public void ResetProperties()
        {
            _usagesRepository.ResetUsages();
        }

        public Dictionary<string, string> GetVadsStatusAnalyticsProperties()
        {
            // Devices from the State.Disabled query are added first, so their names are marked
            // Disabled before any device from the State.Active query is considered.
            var managedChatRenderDevices =
                _audioDevicesInformationService.GetAudioDevices(null, State.Disabled, true, false);
            var managedChatCaptureDevices =
                _audioDevicesInformationService.GetAudioDevices(null, State.Active, true, false);

            var devicesStatus = new Dictionary<string, string>();
            foreach (var device in managedChatRenderDevices)
            {
                var statusAnalyticName = GetDeviceStatusAnalyticName(device);
                // TryAdd keeps the first value for each name. If two devices map to the same name,
                // or a name is already marked Disabled, the later entries are ignored.
                _ = devicesStatus.TryAdd(statusAnalyticName, Disabled);
            }

            foreach (var device in managedChatCaptureDevices)
            {
                var statusAnalyticName = GetDeviceStatusAnalyticName(device);
                // An active device with any default role other than None is reported as Defaulted,
                // otherwise as Activated.
                _ = devicesStatus.TryAdd(statusAnalyticName, device.DefaultRole != DeviceDefaultRoles.None ? Defaulted : Activated);
            }

            return devicesStatus;
        }

        public Dictionary<string, bool> GetFallbackAnalyticsProperties()
        {
            // The three fallback settings are read at call time, so the heartbeat reports their
            // state at the moment it is sent.
            return new Dictionary<string, bool>
            {
                [FallbackEnabledName] = _fallbackService.IsEnabled,
                [FallbackWirelessEnabledName] = _fallbackService.IsWirelessTriggerEnabled,
                [FallbackOnRebootEnabledName] = _fallbackService.IsFallbackOnRebootEnabled
            };
        }

        /// <summary>
        /// Delegates to the usages repository, which converts the keys to snake case.
        /// </summary>
        public Dictionary<string, VadUsage> GetVadUsageAnalyticsProperties()
        {
            return _usagesRepository.GetVadUsageAnalyticsProperties();
        }

        public Dictionary<string, AppsRoutingUsage> GetAppRoutingUsagesAnalyticsProperties()
        {
            return _usagesRepository.GetAppRoutingUsagesAnalyticsProperties();
        }

        private static string GetDeviceStatusAnalyticName(AudioDevice device)
        {
            // Maps a device to its analytics name by role, splitting ChatCapture and Stream by
            // data flow. For example, a ChatCapture device with Capture flow gives chat_capture,
            // and one with any other flow gives chat_capture_render_endpoint. A role not listed
            // throws ArgumentException, which escapes both the status method and the heartbeat
            // send.
            return device.Role switch
            {
                DeviceRole.Game => GameVadUsageAnalyticsName,
                DeviceRole.ChatRender => ChatRenderVadUsageAnalyticsName,
                DeviceRole.ChatCapture when device.DataFlow == DeviceDataFlow.Capture => ChatCaptureVadUsageAnalyticsName,
                DeviceRole.ChatCapture => ChatCaptureRenderEndpointVadUsageAnalyticsName,
                DeviceRole.Stream when device.DataFlow == DeviceDataFlow.Render => StreamVadRenderEndpointVadUsageAnalyticsName,
                DeviceRole.Stream => StreamVadCaptureEndpointVadUsageAnalyticsName,
                DeviceRole.Media => MediaVadUsageAnalyticsName,
                DeviceRole.Aux => AuxVadUsageAnalyticsName,
                _ => throw new ArgumentException($"{device.Role} not handled for heartbeat analytics", nameof(device))
            };
        }
    }
}
