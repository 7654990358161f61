/*
 * Bridges chat-mix state between device events and the GG websocket. Absolute attenuations
 * reported by a device are converted to 0–1 gains and handed to the chat-mix service, and outgoing
 * chat-mix values are converted back and sent as events. Register subscribes three handlers once:
 * device chat-mix changes go to SetChatMixFromDevice, while game or chat redirection changes and
 * chat-mix status changes send fetch requests so that devices report their current mix. Dispose
 * removes the same three handlers, and the _registered flag keeps subscribing and unsubscribing
 * paired.
 */
using QuaraTix.Logging;
using QuaraTix.Models.ChatMix;
using QuaraTix.Models.Events.ChatMix;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.GGDeviceEvent;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Services.Redirections;
using static QuaraTix.Services.Constants.GGEvents;

namespace QuaraTix.Services.ChatMix;

public class ChatMixEventsService : IChatMixEventsService, IDisposable
{
    /// <summary>
    /// Event name for asking one device to report its chat mix; it is sent with a FetchChatMixData
    /// that names the device.
    /// </summary>
    private const string EventDeviceFetchChatmix = "EVENT_DEVICE_FETCH_CHATMIX";

    private readonly IGGDeviceEventService _deviceNotificationService;
    private readonly IChatMixService _chatMixService;
    private readonly IClassicRedirectionService _redirectionService;
    private readonly IGGWebSocketService _ggWebSocketService;
    private readonly ILogger _logger;

    private bool _disposedValue;
    /// <summary>
    /// Prevents Register from subscribing twice, and lets Dispose unsubscribe only what was
    /// actually subscribed.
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
        using (_logger.TimeAnalysis())
        {
            // Repeated calls do nothing, so the handlers are never attached twice.
            if (!_registered)
            {
                _deviceNotificationService.ChatmixChanged += HandleChatMixEvents;
                _redirectionService.DeviceChanged += HandleRedirectionDeviceChanged;
                _chatMixService.ChatMixStatusChanged += HandleChatMixStatusChanged;

                // Asks the game and chat devices for their mix straight away, so the state is
                // known without waiting for a change event.
                FetchChatmix();

                _registered = true;
            }
        }
    }

    /// <summary>
    /// Applies a device-side chat-mix change. Only absolute changes are applied; relative changes
    /// are logged and dropped. All exceptions are caught so that a bad event never escapes into the
    /// service that raised it.
    /// </summary>
    public void HandleChatMixEvents(object? sender, ChatMixEventArgs? e)
    {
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
                    case ChatChangeType.Absolute:
                        // Attenuation arrives as an integer percent, so 100 becomes 1.0 and 40
                        // becomes 0.4. ChatMixService then requires both values to be in [0,1]
                        // with at least one of them equal to 1.
                        var gameGain = EngineAttenuationToRatio(e.AbsoluteGameAttenuation);
                        var chatGain = EngineAttenuationToRatio(e.AbsoluteChatAttenuation);

                        _chatMixService.SetChatMixFromDevice(e.Devices, gameGain, chatGain);
                        break;
                    case ChatChangeType.Relative:
                        _logger.Debug($"Relative chat mix change is not yet supported");
                        break;
                    default:
                        _logger.Error($"Setting chatmix values via a ${e.ChangeType} event currently isn't implemented");
                        break;
                }
            }
            catch (ReadonlyResourceException)
            {
                return; // Device is readonly so there is nothing to do
            }
            catch (Exception ex)
            {
                // Range and argument errors from ChatMixService's gain conversion land here and
                // are only logged at debug level.
                _logger.Debug(ex, $"There was an error trying to set chatmix settings");
            }
        }

        static float EngineAttenuationToRatio(int absoluteAttenuation) => absoluteAttenuation / 100f;
    }

    public void HandleRedirectionDeviceChanged(object? sender, ClassicRedirectionDeviceChangedEventArgs? e)
    {
        using (_logger.TimeAnalysis())
        {
            // Only the game and chat redirections affect chat mix; a null event does not match the
            // pattern and is ignored.
            if (e?.Id is RedirectionId.Game or RedirectionId.Chat)
            {
                // Only the newly selected device is queried; the other redirection's device is not
                // fetched again here.
                FetchDeviceChatMixData(e.NewDeviceId);
            }
        }
    }

    private void HandleChatMixStatusChanged(object? sender, EventArgs args)
    {
        // Raised after ChatMixService recomputes its state, so both devices are asked for their
        // current mix again.
        FetchChatmix();
    }

    private void FetchChatmix()
    {
        // Game first, then chat; when both redirections point to the same device, two identical
        // fetch requests are sent.
        var gameDeviceId = _redirectionService.GetDeviceId(RedirectionId.Game);
        var chatDeviceId = _redirectionService.GetDeviceId(RedirectionId.Chat);

        FetchDeviceChatMixData(gameDeviceId);
        FetchDeviceChatMixData(chatDeviceId);
    }

    public void SendChatMixEvent(string mmDeviceId, float gameGainPercentage, float chatGainPercentage)
    {
        using (_logger.TimeAnalysis())
        {
            // Inverse of the incoming conversion, truncated toward zero: 0.456 becomes 45 and 1.0
            // becomes 100.
            var absoluteGameAttenuation = RatioToEnginePercent(gameGainPercentage);
            var absoluteChatAttenuation = RatioToEnginePercent(chatGainPercentage);

            // RelativeChange is 0 because this method only ever sends an absolute mix for a single
            // device.
            var chatmixData = new ChatMixData
            {
                Devices = new HashSet<string> { mmDeviceId },
                ChangeType = ChatChangeType.Absolute,
                AbsoluteGameAttenuation = absoluteGameAttenuation,
                AbsoluteChatAttenuation = absoluteChatAttenuation,
                RelativeChange = 0
            };

            _ggWebSocketService.SendEvent(EventDeviceChatmix, chatmixData);
        }

        static int RatioToEnginePercent(float ratio) => (int)(ratio * 100f);
    }

    public void FetchDeviceChatMixData(string mmDeviceId)
    {
        using (_logger.TimeAnalysis())
        {
            var data = new FetchChatMixData
            {
                Device = mmDeviceId
            };

            _ggWebSocketService.SendEvent(EventDeviceFetchChatmix, data);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // Second and later calls do nothing.
        if (!_disposedValue)
        {
            if (disposing)
            {
                // Unsubscribes only if Register ran, removing exactly the three handlers it
                // attached.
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
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
