/*
 * Bridges device chat-mix traffic and the chat mix service: once registered, it turns absolute
 * attenuation events from devices into gain ratios for the chat mix service, and it sends fetch
 * and set requests back out over the GG web socket. Register must run first, since it wires the
 * three event handlers and immediately requests current values for the game and chat redirection
 * devices. Afterwards a change of game or chat redirection, or a chat-mix status change, triggers
 * fresh fetch requests. Dispose undoes the subscriptions only if Register actually made them.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.Constants;
using QuaraTix.Models.Events.ChatMix;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.Interfaces;
using QuaraTix.Logging;

namespace QuaraTix.Services.Services
{
    /// <summary>
    /// Every dependency is required; the constructor throws ArgumentNullException for any null, so
    /// handlers never need null checks on these fields.
    /// </summary>
    public class ChatMixEventsService : IChatMixEventsService, IDisposable
    {
        /// <summary>
        /// Event name for asking a device to report its chat mix, distinct from
        /// GGEvents.EventDeviceChatmix, which SendChatMixEvent uses to push values.
        /// </summary>
        private const string EventDeviceFetchChatmix = "EVENT_DEVICE_FETCH_CHATMIX";

        private readonly IGGDeviceEventService _deviceNotificationService;
        private readonly IChatMixService _chatMixService;
        private readonly IClassicRedirectionService _redirectionService;
        private readonly IGGWebSocketService _ggWebSocketService;
        private readonly ILogger _logger;

        private bool _disposedValue;
        /// <summary>
        /// Guards against subscribing twice, which would run each handler twice per event, and
        /// tells Dispose whether there is anything to unsubscribe.
        /// </summary>
        private bool _registered;

        public ChatMixEventsService(
            IGGDeviceEventService deviceNotificationService,
            IChatMixService chatMixService,
            IClassicRedirectionService redirectionService,
            IGGWebSocketService ggWebSocketService,
            ILogger logger)
        {
            _deviceNotificationService = deviceNotificationService ?? throw new ArgumentNullException(nameof(deviceNotificationService));
            _chatMixService = chatMixService ?? throw new ArgumentNullException(nameof(chatMixService));
            _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Register()
        {
            // Calls after the first are no-ops, so Register can be called repeatedly.
            using (_logger.TimeAnalysis())
            {
                if (!_registered)
                {
                    _deviceNotificationService.ChatmixChanged += HandleChatMixEvents;
                    _redirectionService.DeviceChanged += HandleRedirectionDeviceChanged;
                    _chatMixService.ChatMixStatusChanged += HandleChatMixStatusChanged;
                    // Runs after the subscriptions so that replies to these fetch requests are not
                    // missed.
                    FetchChatmix();

                    _registered = true;
                }
            }
        }

        public void HandleChatMixEvents(object sender, ChatMixEventArgs e)
        {
            // Devices report attenuation as a whole-number percentage, so 75 becomes 0.75 and 100
            // becomes 1.0.
            float EngineAttenuationToRatio(int absoluteAttenuation) => (float)absoluteAttenuation / 100;

            using (_logger.TimeAnalysis())
            {
                if (e is null)
                {
                    return;
                }

                try
                {
                    switch (e.ChangeType)
                    {
                        // Relative changes are only logged; chat mix gains are left as they were.
                        case Models.ChatMix.ChatChangeType.Relative:
                            _logger.Debug("Relative chat mix change is not yet supported");
                            break;

                        // For example, game 100 and chat 40 become 1.0 and 0.4; the chat mix
                        // service ignores the call unless its chat mix device is in e.Devices.
                        case Models.ChatMix.ChatChangeType.Absolute:
                            float gameGainPercentage = EngineAttenuationToRatio(e.AbsoluteGameAttenuation);
                            float chatGainPercentage = EngineAttenuationToRatio(e.AbsoluteChatAttenuation);
                            _chatMixService.SetChatMixFromDevice(e.Devices, gameGainPercentage, chatGainPercentage);
                            break;

                        default:
                            _logger.Error($"Setting chatmix values via a ${e.ChangeType} event currently isn't implemented");
                            break;
                    }
                }
                catch (ReadonlyResourceException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex, "There was an error trying to set chatmix settings");
                }
            }
        }

        public void HandleRedirectionDeviceChanged(object sender, ClassicRedirectionDeviceChangedEventArgs e)
        {
            using (_logger.TimeAnalysis())
            {
                // A null e fails the pattern and does nothing; only game and chat redirections
                // matter, and the new device is asked for its current chat mix.
                if (e?.Id is RedirectionId.Game or RedirectionId.Chat)
                {
                    FetchDeviceChatMixData(e.NewDeviceId);
                }
            }
        }

        /// <summary>
        /// The chat mix service raises this after recomputing its state, so both redirected devices
        /// are asked again for their values.
        /// </summary>
        private void HandleChatMixStatusChanged(object sender, EventArgs args)
        {
            FetchChatmix();
        }

        /// <summary>
        /// When game and chat point at the same device, two identical fetch requests go out for it.
        /// </summary>
        private void FetchChatmix()
        {
            string gameDevice = _redirectionService.GetDeviceId(RedirectionId.Game);
            string chatDevice = _redirectionService.GetDeviceId(RedirectionId.Chat);

            FetchDeviceChatMixData(gameDevice);
            FetchDeviceChatMixData(chatDevice);
        }


        public void SendChatMixEvent(string mmDeviceId, float gameGainPercentage, float chatGainPercentage)
        {
            // Inverse of the conversion in HandleChatMixEvents, but it truncates: 0.755 gives
            // 75.5, which becomes 75.
            int RatioToEnginePercent(float ratio) => (int)(ratio * 100);
            using (_logger.TimeAnalysis())
            {
                // Convert to something chatmix can use
                int absoluteGameAttenuation = RatioToEnginePercent(gameGainPercentage);
                int absoluteChatAttenuation = RatioToEnginePercent(chatGainPercentage);

                // Always sends an absolute change aimed at one device, with no relative step.
                var chatMixData = new ChatMixData
                {
                    Devices = new HashSet<string> { mmDeviceId },
                    ChangeType = Models.ChatMix.ChatChangeType.Absolute,
                    AbsoluteGameAttenuation = absoluteGameAttenuation,
                    AbsoluteChatAttenuation = absoluteChatAttenuation,
                    RelativeChange = 0,
                };

                _ggWebSocketService.SendEvent(GGEvents.EventDeviceChatmix, chatMixData);
            }
        }

        public void FetchDeviceChatMixData(string mmDeviceId)
        {
            using (_logger.TimeAnalysis())
            {
                var fetchData = new FetchChatMixData
                {
                    Device = mmDeviceId
                };

                _ggWebSocketService.SendEvent(EventDeviceFetchChatmix, fetchData);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call with disposing set does work; later calls are no-ops.
            if (!_disposedValue && disposing)
            {
                if (_registered)
                {
                    _deviceNotificationService.ChatmixChanged -= HandleChatMixEvents;
                    _redirectionService.DeviceChanged -= HandleRedirectionDeviceChanged;
                    _chatMixService.ChatMixStatusChanged -= HandleChatMixStatusChanged;
                    _registered = false;
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
