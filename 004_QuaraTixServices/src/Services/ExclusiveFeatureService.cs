/*
 * Unlocks the DynamicEqualizer and BassBoost features once an active device reports them in its
 * metadata. The constructor subscribes to the metadata service's MetadataUpdated event, and every
 * update rescans the active devices. A feature counts as unlocked when any setting exists under
 * its enum name in the key-value store. Unlocking inserts that setting, sends a feature-updated
 * message through the web socket manager and records an analytics event, in that order.
 */
namespace QuaraTix.Services.Services
{
    using System;
    using System.Linq;
    using Interfaces;
    using Logging;
    using Models.AudioDeviceMetadata;
    using Models.AudioSettings;
    using Models.Settings;
    using Models.Analytics;
    using Newtonsoft.Json;
    using Sockets.Server;
    using Sockets.Models;
    using static Constants;

    public class ExclusiveFeatureService : IExclusiveFeatureService
    {
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IDeviceMetadataService _deviceMetadataService;
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;
        private readonly IKeyValueService _keyValueService;
        private readonly IAnalyticsService _analyticsService;
        private readonly ILogger _logger;

        /// <summary>
        /// Only features in this list are ever unlocked; any other feature a device reports is
        /// filtered out.
        /// </summary>
        private readonly Feature[] _exclusiveFeature =
        {
            Feature.DynamicEqualizer,
            Feature.BassBoost,
        };

        public ExclusiveFeatureService(
            ILogger logger,
            IAudioDevicesInformationService audioDevicesInformationService,
            IAnalyticsService analyticsService,
            IDeviceMetadataService audioDeviceMetadataService,
            IKeyValueService keyValueService,
            IWebSocketConnectionManager webSocketConnectionManager)
        {
            _audioDevicesInformationService =
                    audioDevicesInformationService ?? throw new
                            ArgumentNullException(nameof(audioDevicesInformationService));
            _deviceMetadataService =
                    audioDeviceMetadataService ?? throw new
                            ArgumentNullException(nameof(audioDeviceMetadataService));
            _webSocketConnectionManager =
                    webSocketConnectionManager ??
                    throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _analyticsService =
                    analyticsService ??
                    throw new ArgumentNullException(nameof(analyticsService));
            _keyValueService =
                    keyValueService ??
                    throw new ArgumentNullException(nameof(keyValueService));
            _logger = logger ??
                      throw new ArgumentNullException(nameof(logger));
            // The handler stays attached for the life of the instance, and the unlock scan runs
            // synchronously on whichever thread raises MetadataUpdated.
            _deviceMetadataService.MetadataUpdated += OnMetadataUpdate;
        }

        private void OnMetadataUpdate(object sender, EventArgs e)
        {
            UpdateExclusiveFeatures();
        }

        public bool IsUnlocked(Feature feature)
        {
            try
            {
                // Only the presence of the setting is checked, not its value. A lookup failure is
                // logged and reported as locked, so UnlockFeature then goes on to insert the
                // setting.
                return _keyValueService.GetSetting(feature.ToString()) != null;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Unable to get feature status");
            }

            return false;
        }

        private void UpdateExclusiveFeatures()
        {
            try
            {
                var devices = _audioDevicesInformationService.GetAudioDevices(
                    null,
                    State.Active,
                    false,
                    true);

                foreach (var device in devices)
                {
                    var features = _deviceMetadataService.GetFeaturesForDevice(device.ID)
                        .Where(f => _exclusiveFeature.Contains(f));

                    if (features.Any())
                    {
                        foreach (var feature in features)
                        {
                            // If two devices report the same feature, the first call inserts its
                            // setting and the second finds IsUnlocked true and does nothing, so
                            // only one message and one analytics record are produced.
                            UnlockFeature(feature);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, whether from one device's metadata or from the insert, ends the
                // scan, so the remaining devices are not checked until the next metadata update.
                _logger.Error(e, $"unable to unlock features");
            }
        }

        private void UnlockFeature(Feature feature)
        {
            if (IsUnlocked(feature))
            {
                return;
            }

            // The setting is inserted first, so if Insert throws, no message or analytics event is
            // sent. A send failure, by contrast, is caught inside NotifyFeatureUnlocked, so
            // analytics is still tracked.
            UpdateDBFeatureState(feature);
            NotifyFeatureUnlocked(feature);
            _analyticsService.Track(AnalyticsEvent.CreateFeatureActivationEvent(feature));
        }

        private void UpdateDBFeatureState(Feature feature)
        {
            // The stored value is the string true, but IsUnlocked ignores it; both timestamps use
            // local time from DateTime.Now.
            KeyValuePair keyValuePairUnlockedFeatures = new KeyValuePair
            {
                Key = feature.ToString(),
                Value = "true",
                CreatedAt = DateTime.Now,
                UpdatedAt = DateTime.Now,
            };

            _keyValueService.Insert(keyValuePairUnlockedFeatures);
        }

        private void NotifyFeatureUnlocked(Feature feature)
        {
            // The message carries the feature's enum name as its data and is serialized to JSON
            // with Newtonsoft.
            WebSocketEvent keyValueEvent = new WebSocketEvent
            {
                Event = WebSocketEvents.EVENT_FEATURE_UPDATED,
                Data = feature.ToString(),
            };

            try
            {
                var message = JsonConvert.SerializeObject(keyValueEvent);
                _webSocketConnectionManager.SendMessage(message);
            }
            catch (Exception e)
            {
                _logger.Error(e, "There was an error trying to send feature status event to the frontend");
            }
        }
    }
}
