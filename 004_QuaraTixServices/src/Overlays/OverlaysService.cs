/*
 * Turns audio volume, mute and device-change events into on-screen feedback overlays by sending
 * HTTP requests to the client resolved as Constants.HttpClients.GGClient. It also registers four
 * overlay definitions under the product name "sonar", reads their settings and updates them.
 * AddOverlayEvent queues each event under a lock and starts a shared 200 ms timer. When the timer
 * fires, OnTimeElapsed collapses the queue to the latest event per type and group, then shows one
 * single-action overlay or one combined overlay, clears the queue and stops the timer. The two
 * paths share the queue and the last single overlay shown, and each shown overlay is reported to
 * the analytics service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Models.Overlays;
using QuaraTix.Models.Overlays.OverlayEvent;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.Constants;
using QuaraTix.Services.GGLocalization;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.HttpClients.Client;
using QuaraTix.Services.HttpClients.Repository;
using QuaraTix.Services.Overlays.SettingRepository;

namespace QuaraTix.Services.Overlays
{
    /// <summary>
    /// Instances keep the pending event queue, the last single overlay shown and a once-only volume
    /// analytics flag. Their handler stays attached to a timer that is static.
    /// </summary>
    public class OverlaysService : IOverlaysService
    {
        /// <summary>
        /// Base route for registration. The product-scoped routes for settings and display are
        /// built on top of it.
        /// </summary>
        private const string GgOverlaysUri = "/overlays";
        private const string SubAppId = "sonar";
        private const string VolumeOverlayName = "volumeOverlay";
        private const string MuteOverlayName = "muteOverlay";
        private const string MultipleVolumeMuteOverlayName = "multipleVolumeMuteOverlay";
        private const string DeviceChangeOverlayName = "deviceChange";
        /// <summary>
        /// Display time in seconds for every overlay definition below.
        /// </summary>
        private const int DefaultDuration = 5;
        private const OverlayPosition DefaultPosition = OverlayPosition.BottomLeft;
        /// <summary>
        /// Integer flag sent as OverlayUpdateSettings.Enabled. The bool arguments of SetEnabled and
        /// SetAllOverlaysEnabled are mapped to this value or to IsDisabled.
        /// </summary>
        private const int IsEnabled = 1;
        private const int IsDisabled = 0;

        /// <summary>
        /// The timer is static, so every instance shares it. Its 200 ms interval is the batching
        /// window for incoming events and also the age limit that AddOverlayEvent uses to prune
        /// events already shown.
        /// </summary>
        private static readonly Timer _timer = new Timer(200);

        /// <summary>
        /// The four overlay definitions sent on registration. Each Name is also the path segment
        /// that later show and update requests use, so renaming one constant changes both the
        /// registered name and the URLs.
        /// </summary>
        private static readonly IEnumerable<OverlayData> _sonarOverlays = new List<OverlayData>
        {
            new OverlayData
            {
                Name = VolumeOverlayName,
                DisplayName = "quaratix.settings.overlays.volume",
                DefaultEnabledValue = true,
                Type = OverlayType.Feedback,
                DurationSeconds = DefaultDuration,
                DefaultPosition = DefaultPosition
            },
            new OverlayData
            {
                Name = MuteOverlayName,
                DisplayName = "quaratix.settings.overlays.mute",
                DefaultEnabledValue = true,
                Type = OverlayType.Feedback,
                DurationSeconds = DefaultDuration,
                DefaultPosition = DefaultPosition
            },
            new OverlayData
            {
                Name = MultipleVolumeMuteOverlayName,
                DisplayName = "quaratix.settings.overlays.multipleActions",
                DefaultEnabledValue = true,
                Type = OverlayType.Feedback,
                DurationSeconds = DefaultDuration,
                DefaultPosition = DefaultPosition
            },
            new OverlayData
            {
                Name = DeviceChangeOverlayName,
                DisplayName = "quaratix.settings.overlays.deviceChange",
                DefaultEnabledValue = true,
                Type = OverlayType.Feedback,
                DurationSeconds = DefaultDuration,
                DefaultPosition = DefaultPosition
            }
        };

        /// <summary>
        /// Resolves to "/overlays/sonar". The settings GET, the bulk PUT, the per-overlay PUT and
        /// the showFeedback POST all use this prefix.
        /// </summary>
        private readonly string _ggOverlaysEndpoint = $"{GgOverlaysUri}/{SubAppId}";
        private readonly IHttpClientRepository _httpClientRepository;
        /// <summary>
        /// Guards _overlayEvents and _lastSingleShownOverlay. AddOverlayEvent runs on the caller's
        /// thread and OnTimeElapsed runs on a timer thread, and both take this lock.
        /// </summary>
        private readonly object _overlaysEventsLock = new object();
        /// <summary>
        /// Pending events in arrival order. OnTimeElapsed depends on this order to pick the most
        /// recent event per group.
        /// </summary>
        private readonly List<IOverlayEvent> _overlayEvents = new List<IOverlayEvent>();
        private readonly ILogger _logger;
        private readonly IGGLocalizationService _ggLocalizationService;
        private readonly IOverlaysSettingRepository _overlaysSettingRepository;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// The event most recently shown on its own. A later equal event is shown at once, without
        /// waiting for the timer. A batch or a non-matching event sets this back to null.
        /// </summary>
        private IOverlayEvent _lastSingleShownOverlay;
        /// <summary>
        /// Set on the first tracked volume show and never cleared in this class. After that, no
        /// later Volume or DeviceOutVolume single overlay is sent to analytics.
        /// </summary>
        private bool _isSingleActionVolumeTracked;

        /// <summary>
        /// Each dependency is required: a null argument throws ArgumentNullException before the
        /// timer handler is attached.
        /// </summary>
        public OverlaysService(
            IHttpClientRepository httpClientRepository,
            ILogger logger,
            IGGLocalizationService ggLocalizationService,
            IOverlaysSettingRepository overlaysSettingRepository,
            IAnalyticsService analyticsService)
        {
            _httpClientRepository =
                httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _ggLocalizationService =
                ggLocalizationService ?? throw new ArgumentNullException(nameof(ggLocalizationService));
            _overlaysSettingRepository =
                overlaysSettingRepository ?? throw new ArgumentNullException(nameof(overlaysSettingRepository));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));

            // Every constructed instance adds its own handler to the shared static timer.
            _timer.Elapsed += OnTimeElapsed;
        }

        /// <summary>
        /// Reads and writes go directly to the setting repository. AddOverlayEvent therefore sees a
        /// change on the next event it receives.
        /// </summary>
        public bool IsHardwareTriggeredOverlayEnabled
        {
            get => _overlaysSettingRepository.IsHardwareTriggeredOverlayEnabled;
            set => _overlaysSettingRepository.IsHardwareTriggeredOverlayEnabled = value;
        }

        /// <summary>
        /// Queues an event for batched display, or shows it at once when it repeats the last single
        /// overlay. Null events are ignored. Hardware-sourced events are also ignored while
        /// hardware-triggered overlays are off.
        /// </summary>
        public void AddOverlayEvent(IOverlayEvent overlayEventData)
        {
            if (overlayEventData == null)
            {
                return;
            }

            if (overlayEventData.EventSource == ActionSource.Hardware && !IsHardwareTriggeredOverlayEnabled)
            {
                return;
            }

            lock (_overlaysEventsLock)
            {
                _overlayEvents.Add(overlayEventData);
                // Equality comes from the event's own Equals. A match re-shows the overlay and
                // refreshes its timestamp now. This branch does not start the timer, and the event
                // still remains in the queue.
                if (_lastSingleShownOverlay != null && _lastSingleShownOverlay.Equals(overlayEventData))
                {
                    // This call is not wrapped in a try. An exception from it, such as an unknown
                    // role, reaches the caller of AddOverlayEvent.
                    ShowSingleActionOverlay(overlayEventData);
                }
                else
                {
                    if (_overlayEvents.Count > 0)
                    {
                        // Drops queued events whose last show is older than the 200 ms interval.
                        // For example, an event shown 250 ms ago is removed, while one shown 150
                        // ms ago or never shown stays.
                        _overlayEvents.RemoveAll(x =>
                            x.LastShowTimeStamp.HasValue &&
                            (DateTime.UtcNow - x.LastShowTimeStamp.Value).TotalMilliseconds > _timer.Interval);
                    }

                    // Clearing this sends the next repeated event through the batch instead of the
                    // immediate path.
                    _lastSingleShownOverlay = null;
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Sends the new enabled flag for one overlay by name. The return value is the requested
        /// state, and it is returned only if the PUT succeeds; otherwise the exception from
        /// UpdateOverlaySettings propagates.
        /// </summary>
        public async Task<bool> SetEnabled(string overlayName, bool isEnabled)
        {
            await UpdateOverlaySettings(overlayName, new OverlayUpdateSettings { Enabled = isEnabled ? IsEnabled : IsDisabled })
                .ConfigureAwait(true);
            return isEnabled;
        }


        /// <summary>
        /// Sends one bulk PUT that enables or disables every overlay of this product. Failures
        /// throw, the same way as in SetEnabled.
        /// </summary>
        public async Task<bool> SetAllOverlaysEnabled(bool isEnabled)
        {
            await UpdateAllOverlaysSettings(new OverlayUpdateSettings { Enabled = isEnabled ? IsEnabled : IsDisabled })
                .ConfigureAwait(true);
            return isEnabled;
        }

        public async Task<OverlayPosition> SetAllOverlaysPosition(OverlayPosition position)
        {
            // The enum is sent as its integer value. The requested position is returned only after
            // the PUT succeeds.
            await UpdateAllOverlaysSettings(new OverlayUpdateSettings { Position = (int)position }).ConfigureAwait(true);
            return position;
        }

        /// <summary>
        /// Posts the product name and the four definitions to "/overlays" on a thread-pool task. It
        /// returns true on a success status and false in every other case. A failed status or an
        /// exception is logged, but an unresolved client returns false without a log entry.
        /// </summary>
        public Task<bool> RegisterOverlaysToGG()
        {
            return Task.Run(async () =>
            {
                try
                {
                    var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);
                    if (httpClient != null)
                    {
                        var registerOverlaysDato = new SubAppOverlays
                        {
                            ProductName = SubAppId,
                            Overlays = _sonarOverlays
                        };

                        var jsonData = JsonConvert.SerializeObject(registerOverlaysDato);
                        using (var byteContent = ConvertJsonStringToContent(jsonData))
                        {
                            var registrationRequestResult = await httpClient
                                .PostAsync(new Uri(GgOverlaysUri, UriKind.Relative), byteContent)
                                .ConfigureAwait(true);
                            if (registrationRequestResult.IsSuccessStatusCode)
                            {
                                return true;
                            }

                            _logger.Error("Error registering overlays: " + registrationRequestResult.ReasonPhrase);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "RegisterOverlays fail");
                }

                return false;
            });
        }

        /// <summary>
        /// GETs "/overlays/sonar" and returns the product's settings from the deserialized
        /// response. Unlike the show path, this method throws InvalidOperationException when the
        /// client cannot be resolved or the status is not successful.
        /// </summary>
        public async Task<OverlaysSettings> GetAllOverlaysSettings()
        {
            var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);
            if (httpClient != null)
            {
                var getSettingsRequestResult = await httpClient
                    .GetAsync(new Uri(_ggOverlaysEndpoint, UriKind.Relative))
                    .ConfigureAwait(true);
                if (getSettingsRequestResult.IsSuccessStatusCode)
                {
                    var jsonContent = await getSettingsRequestResult.Content.ReadAsStringAsync().ConfigureAwait(true);
                    var requestResponse = JsonConvert.DeserializeObject<OverlaysGetSettings>(jsonContent);
                    return requestResponse.GetProductOverlaysSettings;
                }

                throw new InvalidOperationException("Unable to get overlays settings: " +
                                                    getSettingsRequestResult.ReasonPhrase);
            }

            throw new InvalidOperationException("Unable to get overlays settings: cannot resolve GG client");
        }

        /// <summary>
        /// POSTs a feedback payload to "/overlays/sonar/{overlayName}/showFeedback" on a
        /// thread-pool task. The result is true only on a success status. Exceptions are logged and
        /// give false, while a failed status gives false without logging. Every caller in this
        /// class discards the returned task, so the display is fire-and-forget.
        /// </summary>
        private Task<bool> ShowFeedBackOverlay(
            string overlayName,
            ShowFeedBackOverlayPayload payload)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);
                    if (httpClient != null)
                    {
                        var jsonData = JsonConvert.SerializeObject(payload);

                        using (var byteContent = ConvertJsonStringToContent(jsonData))
                        {
                            // For example, "volumeOverlay" gives
                            // "/overlays/sonar/volumeOverlay/showFeedback".
                            var showUri = _ggOverlaysEndpoint + "/" + overlayName + "/showFeedback";
                            var registrationRequestResult =
                                await httpClient.PostAsync(new Uri(showUri, UriKind.Relative), byteContent)
                                    .ConfigureAwait(true);
                            if (registrationRequestResult.IsSuccessStatusCode)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "ShowFeedBackOverlay fail");
                }

                return false;
            });
        }

        /// <summary>
        /// PUTs partial settings to "/overlays/sonar/{overlayName}". It returns true on success and
        /// throws InvalidOperationException on a failed status or an unresolved client, so callers
        /// never receive false.
        /// </summary>
        private async Task<bool> UpdateOverlaySettings(string overlayName, OverlayUpdateSettings overlaySettings)
        {
            var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);
            if (httpClient != null)
            {
                var jsonData = JsonConvert.SerializeObject(overlaySettings);

                using (var byteContent = ConvertJsonStringToContent(jsonData))
                {
                    var endpoint = _ggOverlaysEndpoint + "/" + overlayName;
                    var registrationRequestResult = await httpClient
                        .PutAsync(new Uri(endpoint, UriKind.Relative), byteContent)
                        .ConfigureAwait(true);
                    if (registrationRequestResult.IsSuccessStatusCode)
                    {
                        return true;
                    }

                    throw new InvalidOperationException("Unable to update setting for " + overlayName + ": " +
                                                        registrationRequestResult.ReasonPhrase);
                }
            }

            throw new InvalidOperationException("Unable to update setting for " + overlayName +
                                                ": cannot resolve GG client");
        }

        /// <summary>
        /// Same as UpdateOverlaySettings, but the PUT goes to the product route itself so the
        /// settings apply to all of its overlays.
        /// </summary>
        private async Task<bool> UpdateAllOverlaysSettings(OverlayUpdateSettings overlaySettings)
        {
            var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);
            if (httpClient != null)
            {
                var jsonData = JsonConvert.SerializeObject(overlaySettings);

                using (var byteContent = ConvertJsonStringToContent(jsonData))
                {
                    var registrationRequestResult = await httpClient
                        .PutAsync(new Uri(_ggOverlaysEndpoint, UriKind.Relative), byteContent)
                        .ConfigureAwait(true);
                    if (registrationRequestResult.IsSuccessStatusCode)
                    {
                        return true;
                    }

                    throw new InvalidOperationException(
                        "Unable to update setting for all overlays: " + registrationRequestResult.ReasonPhrase);
                }
            }

            throw new InvalidOperationException("Unable to update setting for all overlays: cannot resolve GG client");
        }

        /// <summary>
        /// Encodes the JSON as UTF-8 and labels it application/json. The caller owns the content,
        /// and every caller here disposes it with a using block once the request finishes.
        /// </summary>
        private static ByteArrayContent ConvertJsonStringToContent(string jsonContent)
        {
            var byteContent = new ByteArrayContent(Encoding.UTF8.GetBytes(jsonContent))
            {
                Headers = { ContentType = new MediaTypeHeaderValue("application/json") }
            };

            return byteContent;
        }

        /// <summary>
        /// Runs on a timer thread once the 200 ms window has passed. It collapses the queued events
        /// into one display and then resets the queue and the timer.
        /// </summary>
        private void OnTimeElapsed(object sender, ElapsedEventArgs e)
        {
            lock (_overlaysEventsLock)
            {
                // The batch is dropped and the timer stopped even when showing it throws, so one
                // event without a label or icon does not block every later overlay.
                try
                {
                    if (_overlayEvents.Count > 0)
                    {
                        // With one queued event, the grouping is skipped and that event is shown
                        // directly.
                        if (_overlayEvents.Count > 1)
                        {
                            var overlaysToShow = new List<IOverlayEvent>();
                            // Types are visited in order of first arrival. Within a type, events
                            // are grouped by the key from each event's Group(), and only the last
                            // event of each group is kept, which is the newest because the list is
                            // in arrival order. For example, four volume presses on one target
                            // collapse to one entry. Adding a mute on another target gives two
                            // entries and a combined overlay.
                            foreach (var eventType in _overlayEvents.Select(x => x.EventType).Distinct())
                            {
                                var overlaysById = _overlayEvents
                                    .Where(x => x.EventType == eventType)
                                    .GroupBy(a => a.Group())
                                    .Select(b => b.Last())
                                    .ToList();

                                overlaysToShow.AddRange(overlaysById);
                            }

                            // When grouping leaves one event, such as repeated presses on one
                            // target, the single overlay is shown and the immediate-repeat path is
                            // armed.
                            if (overlaysToShow.Count == 1)
                            {
                                ShowSingleActionOverlay(overlaysToShow[0]);
                            }
                            else
                            {
                                ShowMultipleActionsOverlay(overlaysToShow);
                            }
                        }
                        else
                        {
                            ShowSingleActionOverlay(_overlayEvents[0]);
                        }
                    }
                }
                finally
                {
                    _overlayEvents.Clear();
                    // Stopping here makes the timer fire once per batch even though it
                    // auto-resets. The next AddOverlayEvent restarts it.
                    _timer.Stop();
                }
            }
        }

        /// <summary>
        /// Builds and sends the overlay that matches the event type. Events that are not
        /// DeviceChange are also reported to analytics. Each case casts with as, so the EventType
        /// value is relied on to match the concrete event class.
        /// </summary>
        private void ShowSingleActionOverlay(IOverlayEvent overlayEvent)
        {
            switch (overlayEvent.EventType)
            {
                case OverlayEventType.Mute:
                    var muteOverlayEvent = overlayEvent as MuteOverlayEvent;
                    ShowMuteOverlay(muteOverlayEvent.Role, muteOverlayEvent.RedirectionId,
                        muteOverlayEvent.IsMuted, muteOverlayEvent.Volume);
                    TrackSingleActionShowOverlayEvent(muteOverlayEvent.EventType, muteOverlayEvent.EventSource,
                        muteOverlayEvent.Role, muteOverlayEvent.RedirectionId, feature: null);
                    break;
                case OverlayEventType.Volume:
                    var volumeOverlayEvent = overlayEvent as VolumeOverlayEvent;
                    ShowVolumeOverlay(volumeOverlayEvent.Role, volumeOverlayEvent.RedirectionId, volumeOverlayEvent.Volume,
                        volumeOverlayEvent.VolumeDirection);
                    TrackSingleActionShowOverlayEvent(volumeOverlayEvent.EventType, volumeOverlayEvent.EventSource,
                        volumeOverlayEvent.Role, volumeOverlayEvent.RedirectionId, feature: null);
                    break;
                case OverlayEventType.DeviceOutMute:
                    var deviceOutMuteOverlayEvent = overlayEvent as DeviceOutMuteOverlayEvent;
                    ShowDeviceOutMuteOverlay(deviceOutMuteOverlayEvent.Feature,
                        deviceOutMuteOverlayEvent.IsMuted, deviceOutMuteOverlayEvent.Volume);
                    TrackSingleActionShowOverlayEvent(deviceOutMuteOverlayEvent.EventType,
                        deviceOutMuteOverlayEvent.EventSource, role: null, redirectionId: null,
                        deviceOutMuteOverlayEvent.Feature);
                    break;
                case OverlayEventType.DeviceOutVolume:
                    var deviceOutVolumeOverlayEvent = overlayEvent as DeviceOutVolumeOverlayEvent;
                    ShowDeviceOutVolumeOverlay(deviceOutVolumeOverlayEvent.Feature,
                        deviceOutVolumeOverlayEvent.Volume, deviceOutVolumeOverlayEvent.VolumeDirection);
                    TrackSingleActionShowOverlayEvent(deviceOutVolumeOverlayEvent.EventType,
                        deviceOutVolumeOverlayEvent.EventSource, role: null, redirectionId: null,
                        deviceOutVolumeOverlayEvent.Feature);
                    break;
                // Device changes are shown but not tracked in analytics.
                case OverlayEventType.DeviceChange:
                    var deviceChangeOverlayEvent = overlayEvent as DeviceChangeOverlayEvent;
                    ShowDeviceChangeOverlay(deviceChangeOverlayEvent.Role,
                        deviceChangeOverlayEvent.Direction, deviceChangeOverlayEvent.DeviceName);
                    break;
            }

            // The timestamp feeds the 200 ms prune in AddOverlayEvent. Storing the event arms the
            // immediate path for an equal event that arrives next.
            overlayEvent.LastShowTimeStamp = DateTime.UtcNow;
            _lastSingleShownOverlay = overlayEvent;
        }

        /// <summary>
        /// Joins one line per event with "\n" separators and no trailing newline; three events give
        /// "a\nb\nc". It then sends the text as one combined overlay and tracks the distinct
        /// sources and types.
        /// </summary>
        private void ShowMultipleActionsOverlay(List<IOverlayEvent> overlayEvents)
        {
            var content = new StringBuilder();
            for (var i = 0; i < overlayEvents.Count; i++)
            {
                var last = i + 1 == overlayEvents.Count;
                content.Append(GetMultipleActionEventContent(overlayEvents[i]) + (!last ? "\n" : string.Empty));
            }

            ShowMultipleActionsOverlay(content.ToString());
            // A combined overlay ends the immediate-repeat path, so the next event is batched
            // again.
            _lastSingleShownOverlay = null;
            TrackMultipleActionsShowOverlayEvent(overlayEvents.Select(x => x.EventSource).Distinct().ToList(),
                overlayEvents.Select(x => x.EventType).Distinct().ToList());
        }

        /// <summary>
        /// Sends the combined text under the multipleVolumeMuteOverlay name with the product icon
        /// and no volume slider.
        /// </summary>
        private void ShowMultipleActionsOverlay(string content)
        {
            var title = _ggLocalizationService.Quaratix.Overlays.MultipleActionsOverlay.Title;
            var payload = new ShowFeedBackOverlayPayload
            {
                Title = title,
                Content = content,
                Color = OverlayColor.Red,
                Icon = OverlayIconId.Sonar,
                SecondaryIcon = OverlayIconId.Default,
                ShowVolumeSlider = false
            };

            ShowFeedBackOverlay(MultipleVolumeMuteOverlayName, payload);
        }

        /// <summary>
        /// A null role means the master target. The content and icon come from GetContent and
        /// GetIconId, so an unmapped role or redirection throws before anything is sent.
        /// </summary>
        private void ShowVolumeOverlay(DeviceRole? role, StreamRedirectionId? redirectionId, float volume,
            OverlayVolumeDirection direction)
        {
            var title = _ggLocalizationService.Quaratix.Settings.Overlays.Volume;
            var payload = new ShowFeedBackOverlayPayload
            {
                Title = title,
                Content = GetContent(role, redirectionId),
                Color = OverlayColor.Red,
                Icon = GetIconId(role),
                SecondaryIcon = direction == OverlayVolumeDirection.Up
                    ? OverlayIconId.VolumeLevelUp
                    : OverlayIconId.VolumeLevelDown,
                Volume = Convert.ToInt32(volume * 100),
                IsMuted = false,
                ShowVolumeSlider = true
            };

            ShowFeedBackOverlay(VolumeOverlayName, payload);
        }

        /// <summary>
        /// Same payload as ShowVolumeOverlay, but the label and icon come from the output feature,
        /// and it is shown through the same volumeOverlay name.
        /// </summary>
        private void ShowDeviceOutVolumeOverlay(Feature feature, float volume, OverlayVolumeDirection direction)
        {
            var title = _ggLocalizationService.Quaratix.Settings.Overlays.Volume;
            var payload = new ShowFeedBackOverlayPayload
            {
                Title = title,
                Content = GetContent(feature),
                Color = OverlayColor.Red,
                Icon = GetIconId(feature),
                SecondaryIcon = direction == OverlayVolumeDirection.Up
                    ? OverlayIconId.VolumeLevelUp
                    : OverlayIconId.VolumeLevelDown,
                Volume = Convert.ToInt32(volume * 100),
                IsMuted = false,
                ShowVolumeSlider = true
            };

            ShowFeedBackOverlay(VolumeOverlayName, payload);
        }

        /// <summary>
        /// The title and secondary icon follow the muted state. The slider still shows the current
        /// volume scaled by 100.
        /// </summary>
        private void ShowMuteOverlay(DeviceRole? role, StreamRedirectionId? redirectionId, bool isMuted, float volume)
        {
            var title = isMuted ? _ggLocalizationService.Quaratix.Overlays.MuteOverlay.Muted.Title : 
                _ggLocalizationService.Quaratix.Overlays.MuteOverlay.Unmuted.Title;
            var payload = new ShowFeedBackOverlayPayload
            {
                Title = title,
                Content = GetContent(role, redirectionId),
                Color = OverlayColor.Red,
                Icon = GetIconId(role),
                SecondaryIcon = isMuted ? OverlayIconId.SpeakerMuted : OverlayIconId.Speaker,
                Volume = Convert.ToInt32(volume * 100),
                IsMuted = isMuted,
                ShowVolumeSlider = true
            };

            ShowFeedBackOverlay(MuteOverlayName, payload);
        }

        /// <summary>
        /// Output-feature form of ShowMuteOverlay, shown through the same muteOverlay name.
        /// </summary>
        private void ShowDeviceOutMuteOverlay(Feature feature, bool isMuted, float volume)
        {
            var title = isMuted
                ? _ggLocalizationService.Quaratix.Overlays.MuteOverlay.Muted.Title
                : _ggLocalizationService.Quaratix.Overlays.MuteOverlay.Unmuted.Title;
            var payload = new ShowFeedBackOverlayPayload
            {
                Title = title,
                Content = GetContent(feature),
                Color = OverlayColor.Red,
                Icon = GetIconId(feature),
                SecondaryIcon = isMuted ? OverlayIconId.SpeakerMuted : OverlayIconId.Speaker,
                Volume = Convert.ToInt32(volume * 100),
                IsMuted = isMuted,
                ShowVolumeSlider = true
            };

            ShowFeedBackOverlay(MuteOverlayName, payload);
        }

        /// <summary>
        /// The device name is shown as-is as the content. The volume is zero and the slider is
        /// hidden because no level applies.
        /// </summary>
        private void ShowDeviceChangeOverlay(DeviceRole role, OverlayDeviceChangeDirection direction,
            string deviceName)
        {
            var title = _ggLocalizationService.Quaratix.Settings.Overlays.DeviceChange;
            var payload = new ShowFeedBackOverlayPayload
            {
                Title = title,
                Content = deviceName,
                Color = OverlayColor.Red,
                Icon = GetIconId(role),
                SecondaryIcon = direction == OverlayDeviceChangeDirection.Next
                    ? OverlayIconId.NextDevice
                    : OverlayIconId.PreviousDevice,
                Volume = 0,
                IsMuted = false,
                ShowVolumeSlider = false
            };

            ShowFeedBackOverlay(DeviceChangeOverlayName, payload);
        }

        /// <summary>
        /// Produces one line of the combined overlay in the form "action | target", with the scaled
        /// volume appended for volume events. For example, a Volume Up event on Game at 0.5 gives
        /// the localized volume-up text, " | ", the Gaming label and " 50". An unlisted event type
        /// gives an empty line.
        /// </summary>
        private string GetMultipleActionEventContent(IOverlayEvent overlayEvent)
        {
            var content = string.Empty;
            const string separator = " | ";
            switch (overlayEvent.EventType)
            {
                case OverlayEventType.Mute:
                    var muteOverlayEvent = overlayEvent as MuteOverlayEvent;
                    content = (muteOverlayEvent.IsMuted
                                  ? _ggLocalizationService.Quaratix.Overlays.MuteOverlay.Muted.Title
                                  : _ggLocalizationService.Quaratix.Overlays.MuteOverlay.Unmuted.Title) +
                              separator + GetContent(muteOverlayEvent.Role, muteOverlayEvent.RedirectionId);
                    break;
                case OverlayEventType.Volume:
                    var volumeOverlayEvent = overlayEvent as VolumeOverlayEvent;
                    content = (volumeOverlayEvent.VolumeDirection == OverlayVolumeDirection.Up
                                  ? _ggLocalizationService.Quaratix.Settings.Shortcuts.VolumeUp
                                  : _ggLocalizationService.Quaratix.Settings.Shortcuts.VolumeDown) + separator +
                              GetContent(volumeOverlayEvent.Role, volumeOverlayEvent.RedirectionId) +
                              $" {Convert.ToInt32(volumeOverlayEvent.Volume * 100)}";
                    break;
                case OverlayEventType.DeviceOutVolume:
                    var deviceOutVolumeOverlayEvent = overlayEvent as DeviceOutVolumeOverlayEvent;
                    content = (deviceOutVolumeOverlayEvent.VolumeDirection == OverlayVolumeDirection.Up
                                  ? _ggLocalizationService.Quaratix.Settings.Shortcuts.VolumeUp
                                  : _ggLocalizationService.Quaratix.Settings.Shortcuts.VolumeDown) + separator +
                              GetContent(deviceOutVolumeOverlayEvent.Feature) +
                              $" {Convert.ToInt32(deviceOutVolumeOverlayEvent.Volume * 100)}";
                    break;
                case OverlayEventType.DeviceOutMute:
                    var deviceOutMuteOverlayEvent = overlayEvent as DeviceOutMuteOverlayEvent;
                    content = (deviceOutMuteOverlayEvent.IsMuted
                                  ? _ggLocalizationService.Quaratix.Overlays.MuteOverlay.Muted.Title
                                  : _ggLocalizationService.Quaratix.Overlays.MuteOverlay.Unmuted.Title) +
                              separator + GetContent(deviceOutMuteOverlayEvent.Feature);
                    break;
                case OverlayEventType.DeviceChange:
                    var deviceChangeOverlayEvent = overlayEvent as DeviceChangeOverlayEvent;
                    content = GetContent(deviceChangeOverlayEvent.Role) + separator +
                              deviceChangeOverlayEvent.DeviceName;
                    break;
            }

            return content;
        }

        /// <summary>
        /// Maps a role and redirection pair to its localized label. A null role means master. For
        /// each role, a null redirection gives the plain role label, and Streaming or Monitoring
        /// give the stream or monitor variant. Any other pair throws InvalidOperationException.
        /// </summary>
        private string GetContent(DeviceRole? role, StreamRedirectionId? redirectionId = null)
        {
            string content;
            switch (role)
            {
                case null:
                    switch (redirectionId)
                    {
                        case StreamRedirectionId.Streaming:
                            content = _ggLocalizationService.Quaratix.Actions.MasterStream;
                            break;
                        case StreamRedirectionId.Monitoring:
                            content = _ggLocalizationService.Quaratix.Actions.MasterMonitor;
                            break;
                        case null:
                            content = _ggLocalizationService.Common.MasterControl;
                            break;
                        default:
                            throw new InvalidOperationException($"Unknown (role, stream reditection id) '({role}, {redirectionId})'");
                    }

                    break;
                case DeviceRole.Game:
                    switch (redirectionId)
                    {
                        case StreamRedirectionId.Streaming:
                            content = _ggLocalizationService.Quaratix.Actions.GameStream;
                            break;
                        case StreamRedirectionId.Monitoring:
                            content = _ggLocalizationService.Quaratix.Actions.GameMonitor;
                            break;
                        case null:
                            content = _ggLocalizationService.Common.Gaming;
                            break;
                        default:
                            throw new InvalidOperationException($"Unknown (role, stream reditection id) '({role}, {redirectionId})'");
                    }

                    break;
                case DeviceRole.ChatRender:
                    switch (redirectionId)
                    {
                        case StreamRedirectionId.Streaming:
                            content = _ggLocalizationService.Quaratix.Actions.ChatStream;
                            break;
                        case StreamRedirectionId.Monitoring:
                            content = _ggLocalizationService.Quaratix.Actions.ChatMonitor;
                            break;
                        case null:
                            content = _ggLocalizationService.Common.Chat;
                            break;
                        default:
                            throw new InvalidOperationException($"Unknown (role, stream reditection id) '({role}, {redirectionId})'");
                    }

                    break;
                case DeviceRole.Media:
                    switch (redirectionId)
                    {
                        case StreamRedirectionId.Streaming:
                            content = _ggLocalizationService.Quaratix.Actions.MediaStream;
                            break;
                        case StreamRedirectionId.Monitoring:
                            content = _ggLocalizationService.Quaratix.Actions.MediaMonitor;
                            break;
                        case null:
                            content = _ggLocalizationService.Common.Media;
                            break;
                        default:
                            throw new InvalidOperationException($"Unknown (role, stream reditection id) '({role}, {redirectionId})'");
                    }

                    break;
                case DeviceRole.Aux:
                    switch (redirectionId)
                    {
                        case StreamRedirectionId.Streaming:
                            content = _ggLocalizationService.Quaratix.Actions.AuxStream;
                            break;
                        case StreamRedirectionId.Monitoring:
                            content = _ggLocalizationService.Quaratix.Actions.AuxMonitor;
                            break;
                        case null:
                            content = _ggLocalizationService.Common.Aux;
                            break;
                        default:
                            throw new InvalidOperationException($"Unknown (role, stream reditection id) '({role}, {redirectionId})'");
                    }

                    break;
                case DeviceRole.ChatCapture:
                    switch (redirectionId)
                    {
                        case StreamRedirectionId.Streaming:
                            content = _ggLocalizationService.Quaratix.Actions.MicStream;
                            break;
                        case StreamRedirectionId.Monitoring:
                            content = _ggLocalizationService.Quaratix.Actions.MicMonitor;
                            break;
                        case null:
                            // The capture role with no redirection uses the virtual microphone
                            // label rather than a Common entry.
                            content = _ggLocalizationService.Quaratix.VirtualAudioDevice.Mic;
                            break;
                        default:
                            throw new InvalidOperationException($"Unknown (role, stream reditection id) '({role}, {redirectionId})'");
                    }

                    break;
                default:
                    throw new InvalidOperationException($"Unknown (role, stream reditection id) '({role}, {redirectionId})'");
            }

            return content;
        }

        /// <summary>
        /// Only HeadphoneOut and LineOut have labels. Any other feature throws
        /// InvalidOperationException.
        /// </summary>
        private string GetContent(Feature feature)
        {
            string content;
            switch (feature)
            {
                case Feature.HeadphoneOut:
                    content = _ggLocalizationService.Quaratix.Actions.HeadphoneOut;
                    break;
                case Feature.LineOut:
                    content = _ggLocalizationService.Quaratix.Actions.LineOut;
                    break;
                default:
                    throw new InvalidOperationException($"Unknown feature '({feature})'");
            }

            return content;
        }

        /// <summary>
        /// A null role maps to the master icon, and each listed role maps to its own icon. A role
        /// outside the five cases throws ArgumentException.
        /// </summary>
        private static OverlayIconId GetIconId(DeviceRole? role)
        {
            OverlayIconId iconId;

            if (role.HasValue)
            {
                switch (role)
                {
                    case DeviceRole.Aux:
                        iconId = OverlayIconId.AuxVad;
                        break;
                    case DeviceRole.ChatRender:
                        iconId = OverlayIconId.ChatVad;
                        break;
                    case DeviceRole.Game:
                        iconId = OverlayIconId.GameVad;
                        break;
                    case DeviceRole.Media:
                        iconId = OverlayIconId.MediaVad;
                        break;
                    case DeviceRole.ChatCapture:
                        iconId = OverlayIconId.MicVad;
                        break;
                    default:
                        throw new ArgumentException($"Unknown role '{role}'", nameof(role));
                }
            }
            else
            {
                iconId = OverlayIconId.MasterVad;
            }

            return iconId;
        }

        /// <summary>
        /// LineOut reuses the Speaker icon, which the mute overlays also use as the unmuted
        /// secondary icon.
        /// </summary>
        private static OverlayIconId GetIconId(Feature feature)
        {
            OverlayIconId iconId;
            switch (feature)
            {
                case Feature.HeadphoneOut:
                    iconId = OverlayIconId.HeadphoneOut;
                    break;
                case Feature.LineOut:
                    iconId = OverlayIconId.Speaker;
                    break;
                default:
                    throw new ArgumentException($"Unknown feature '{feature}'", nameof(feature));
            }

            return iconId;
        }

        /// <summary>
        /// Sends one analytics event for a single overlay. Events with an undefined source are
        /// skipped. Volume and DeviceOutVolume share one flag, so only the first of either kind is
        /// ever tracked, while mute events are tracked every time.
        /// </summary>
        private void TrackSingleActionShowOverlayEvent(
            OverlayEventType type, 
            ActionSource source, 
            DeviceRole? role, 
            StreamRedirectionId? redirectionId, 
            Feature? feature)
        {
            if (source == ActionSource.Undefined)
            {
                return;
            }

            if (type == OverlayEventType.Volume || type == OverlayEventType.DeviceOutVolume)
            {
                if (_isSingleActionVolumeTracked)
                {
                    return;
                }

                _isSingleActionVolumeTracked = true;
            }

            _analyticsService.Track(AnalyticsEvent.CreateSingleActionOverlayShowEvent(type, source, role, redirectionId, feature));
        }

        /// <summary>
        /// Skips tracking only when every source in the batch is Undefined. A batch mixing
        /// Undefined with a real source is tracked with all of its distinct sources.
        /// </summary>
        private void TrackMultipleActionsShowOverlayEvent(List<ActionSource> sources, List<OverlayEventType> types)
        {
            var hasSourceUndefined = sources.TrueForAll(x => x == ActionSource.Undefined);
            if (hasSourceUndefined)
            {
                return;
            }

            _analyticsService.Track(AnalyticsEvent.CreateMultipleActionsOverlayShowEvent(sources, types));
        }
    }
}
