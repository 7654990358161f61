/*
 * Keeps the chat-mix balance, a value in [-1, 1], in the audio repository as two linear gains: one
 * for the game render path and one for chat capture. It also decides whether the balance may be
 * changed. Device and mode changes reported by the device helper recompute a ChatMixState,
 * broadcast the current data and raise ChatMixStatusChanged. SetChatmix bends a balance with a
 * curve and splits it into gains where one side stays at 1 and the other is attenuated; Data reads
 * the gains back and inverts the curve. User changes are allowed only in the Enabled state, and
 * device changes only when both software and hardware chat mix are on.
 */
using Newtonsoft.Json;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.ChatMix;
using QuaraTix.Models.Events.ChatMix;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.ChatMix.Helpers;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using static System.Math;
using static QuaraTix.Services.Constants.GGEvents;
using static QuaraTix.Services.Utils.Math;

namespace QuaraTix.Services.ChatMix;

using ChatMix = QuaraTix.Models.AudioSettings.ChatMix;

public class ChatMixService : IChatMixService
{
    /// <summary>
    /// Shapes the balance curve. With 2, a balance of 0.5 scales to 2*0.5/1.5 ≈ 0.667, while ±1
    /// still maps to ±1.
    /// </summary>
    private const float AttenuationCurveCoefficient = 2f;
    /// <summary>
    /// Tolerance for treating a user's balance as unchanged; differences under 0.001 are dropped.
    /// </summary>
    private const float StepEpsilon = 0.001f;

    private const string EventSonarChatMixData = "EVENT_SONAR_CHATMIX_DATA";

    private const string GameRepositoryId = "Game";
    private const string ChatRepositoryId = "ChatRender";

    private const string OutOfRangeErrorMessage = "Out of range [0.0; 1.0]";

    private readonly IAudioRepository _audioRepository;
    private readonly IWebSocketConnectionManager _webSocketConnectionManager;
    private readonly IGGWebSocketService _ggWebSocketService;
    private readonly ILogger _logger;
    private readonly IAnalyticsService _analyticsService;
    private readonly IDeviceHelper _deviceHelper;

    /// <summary>
    /// The device whose hardware chat-mix reports are accepted. It is set only when hardware chat
    /// mix is enabled and cleared to null whenever it is disabled.
    /// </summary>
    private string? _chatmixDevice;
    private bool _isSoftwareBasedChatMixEnabled;
    private bool _isHardwareBasedChatMixEnabled;
    /// <summary>
    /// One of NoDeviceSelected, DifferentDeviceSelected, FiniteWheel or Enabled, as chosen by
    /// UpdateChatMixState.
    /// </summary>
    private ChatMixState _state;

    public event EventHandler? ChatMixStatusChanged;
    public event EventHandler<ChatMixBalanceEventArgs>? ChatMixBalanceChanged;

    public ChatMixService(
        IAudioRepository audioRepository,
        IWebSocketConnectionManager webSocketConnectionManager,
        IGGWebSocketService gggWebSocketService,
        ILogger logger,
        IAnalyticsService analyticsService,
        IDeviceHelper deviceHelper)
    {
        _audioRepository = audioRepository ?? throw new ArgumentNullException(nameof(audioRepository));
        _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
        _ggWebSocketService = gggWebSocketService ?? throw new ArgumentNullException(nameof(gggWebSocketService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
        _deviceHelper = deviceHelper ?? throw new ArgumentNullException(nameof(deviceHelper));

        _deviceHelper.DeviceOrDependencyChanged += OnDeviceOrDependencyChanged;
        // Runs in the constructor, so gains can already be written to the repository when no
        // single device is selected.
        UpdateChatMixState();
    }

    private void OnDeviceOrDependencyChanged(object? sender, EventArgs e)
        => CheckAndSetChatMixStatus();

    /// <summary>
    /// Built fresh on each read from the stored gains, so it always reflects the repository. It
    /// throws if either gain is outside [0,1] or if neither is 1. Example: game 0.333 and chat 1
    /// give 1 - 0.333 = 0.667, which ToLinear inverts to 0.5.
    /// </summary>
    public ChatMix Data => new()
    {
        Balance = ToLinearBalance(
            _audioRepository.GetChatMixGainLin(GameRepositoryId),
            _audioRepository.GetCaptureChatMixGainLin(ChatRepositoryId)),
        State = _state
    };

    private void CheckAndSetChatMixStatus()
    {
        UpdateChatMixState();
        // Guid.Empty marks a broadcast that is not tied to any user request.
        SendChatMixDataToClient(Guid.Empty);

        // Raised last, after the state and clients are updated; ChatMixEventsService reacts by
        // fetching device mixes again.
        ChatMixStatusChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SetChatMixFromDevice(ISet<string> mmDeviceIds, float gameGainPercentage, float chatGainPercentage)
    {
        using (_logger.TimeAnalysis())
        {
            // Device input is rejected unless both flags are on. UpdateChatMixState sets both only
            // for a single supported, non-fallback device, which is the FiniteWheel state.
            if (!_isSoftwareBasedChatMixEnabled || !_isHardwareBasedChatMixEnabled)
            {
                throw new ReadonlyResourceException("ChatMix balance");
            }

            ArgumentNullException.ThrowIfNull(mmDeviceIds);

            // Reports for any device other than the tracked chat-mix device are ignored without
            // error.
            if (!mmDeviceIds.Contains(_chatmixDevice!))
            {
                return;
            }

            // ToBalance turns the gain pair into a signed value: game 1.0 and chat 0.4 give 0.4 -
            // 1 = -0.6, which SetChatmix then scales.
            var chatmix = new ChatMix { Balance = ToBalance(gameGainPercentage, chatGainPercentage) };
            // Read before the write so that analytics receive the previous balance.
            var valueOld = Data.Balance;
            SetChatmix(chatmix);
            TrackChatmixChange(chatmix, valueOld);
            SendChatMixDataToClient(Guid.Empty);
        }
    }

    public void SetChatMixFromUser(ChatMix data, bool needNotify = true)
    {
        using (_logger.TimeAnalysis())
        {
            ArgumentNullException.ThrowIfNull(data);

            // Users can change the balance only in the Enabled state; FiniteWheel and the
            // no-device states throw.
            if (_state != ChatMixState.Enabled)
            {
                throw new ReadonlyResourceException("ChatMix balance");
            }

            // Compares against the balance read back from the repository, so a near-equal request
            // skips the write, the broadcast and the event.
            if (AlmostEqual(data.Balance, Data.Balance, StepEpsilon))
            {
                return;
            }

            var valueOld = Data.Balance;
            SetChatmix(data);
            // The request's Id is echoed back so the client can match the response to its request.
            SendChatMixDataToClient(data.Id);

            if (needNotify)
            {
                // The new balance is read back after the write, so it reflects the curve round
                // trip rather than the raw requested value.
                ChatMixBalanceChanged?.Invoke(this, new ChatMixBalanceEventArgs(Data.Balance, valueOld));
            }
        }
    }

    /// <summary>
    /// Best effort: any failure, including one in the device lookup, is swallowed so that analytics
    /// never interrupt a device change.
    /// </summary>
    private void TrackChatmixChange(ChatMix data, float valueOld)
    {
        try
        {
            var audioDevice = _deviceHelper.GetChatAudioDevice();

            if (audioDevice != null)
            {
                _analyticsService
                    .Track(AnalyticsEvent.CreateChatMixBalanceChangeFromDeviceEvent(
                        audioDevice.FriendlyName, valueOld, data.Balance));
            }
        }
        catch (Exception) { }
    }

    private void UpdateChatMixState()
    {
        var (gameDeviceId, chatDeviceId, isFallback) = _deviceHelper.GetAudioDeviceIds();

        // When both ids are empty, chat mix is disabled and the balance reset. When only one is
        // empty, the code falls into the different-device case below.
        if (gameDeviceId.Length == 0 && chatDeviceId.Length == 0)
        {
            DisableChatmix();
            _state = ChatMixState.NoDeviceSelected;

            return;
        }

        // In stream mode the helper returns one id for both roles, so this branch is reached only
        // in classic mode with two different ids.
        if (!gameDeviceId.Equals(chatDeviceId, StringComparison.InvariantCulture))
        {
            DisableChatmix();
            _state = ChatMixState.DifferentDeviceSelected;

            return;
        }

        // Either software chat-mix feature is enough, but hardware mode is refused when the
        // stream-mode device is only the streaming-output fallback.
        var features = _deviceHelper.GetDeviceFeatures(gameDeviceId).ToHashSet();
        var isGameSupported = features.Contains(Feature.SoftwareChatmixFinite);
        var isChatSupported = features.Contains(Feature.SoftwareChatmixInfinite);

        if ((isGameSupported || isChatSupported) && !isFallback)
        {
            SetIsHardwareBasedChatMixEnabled(isEnabled: true, device: gameDeviceId);
        }
        else
        {
            SetIsHardwareBasedChatMixEnabled(isEnabled: false);
        }

        // Hardware support yields FiniteWheel, otherwise Enabled; in both cases software chat mix
        // is switched on.
        _state = _isHardwareBasedChatMixEnabled ? ChatMixState.FiniteWheel : ChatMixState.Enabled;
        SetIsSoftwareBasedChatMixEnabled(isEnabled: true);
    }

    /// <summary>
    /// A balance of 0 writes gain 1 to both sides, so disabling chat mix leaves game and chat
    /// unattenuated.
    /// </summary>
    private void DisableChatmix()
    {
        SetIsSoftwareBasedChatMixEnabled(isEnabled: false);
        SetIsHardwareBasedChatMixEnabled(isEnabled: false);

        var chatMix = new ChatMix { Balance = 0 };
        SetChatmix(chatMix);
    }

    private void SetChatmix(ChatMix chatMixData)
    {
        Validate(chatMixData);
        // A positive balance attenuates game and a negative one attenuates chat. For example, 0.5
        // scales to 0.667, giving game 1 - 0.667 = 0.333 and chat 1.667, clamped to 1.
        var scaledBalance = ToScaled(chatMixData.Balance);
        var gameGainLin = Clamp(1 - scaledBalance, 0, 1);
        var chatGainLin = Clamp(1 + scaledBalance, 0, 1);

        _audioRepository.SetChatMixGainLin(GameRepositoryId, gameGainLin);
        _audioRepository.SetCaptureChatMixGainLin(ChatRepositoryId, chatGainLin);
    }

    /// <summary>
    /// Expects a gain pair with one side at 1. It returns chat - 1 when game is 1, otherwise 1 -
    /// game; unlike ToLinearBalance, it does not undo the curve.
    /// </summary>
    private static float ToBalance(float gameGainLin, float chatGainLin)
    {
        if (!IsValueInRange(gameGainLin, 0f, 1f))
        {
            throw new ArgumentOutOfRangeException(nameof(gameGainLin), gameGainLin, OutOfRangeErrorMessage);
        }

        if (!IsValueInRange(chatGainLin, 0f, 1f))
        {
            throw new ArgumentOutOfRangeException(nameof(chatGainLin), chatGainLin, OutOfRangeErrorMessage);
        }

        if (!AlmostEqual(gameGainLin, 1, float.Epsilon) && !AlmostEqual(chatGainLin, 1, float.Epsilon))
        {
            throw new ArgumentException("at least one parameter should 1.0f");
        }

        return AlmostEqual(gameGainLin, 1f, float.Epsilon) ? chatGainLin - 1 : 1 - gameGainLin;
    }

    /// <summary>
    /// Runs the same checks as ToBalance, then ToLinear undoes the curve applied by SetChatmix, so
    /// a written balance reads back close to its original value.
    /// </summary>
    private static float ToLinearBalance(float gameGainScaled, float chatGainScaled)
    {
        if (!IsValueInRange(gameGainScaled, 0f, 1f))
        {
            throw new ArgumentOutOfRangeException(nameof(gameGainScaled), gameGainScaled, OutOfRangeErrorMessage);
        }

        if (!IsValueInRange(chatGainScaled, 0f, 1f))
        {
            throw new ArgumentOutOfRangeException(nameof(chatGainScaled), chatGainScaled, OutOfRangeErrorMessage);
        }

        if (!AlmostEqual(gameGainScaled, 1, float.Epsilon) && !AlmostEqual(chatGainScaled, 1, float.Epsilon))
        {
            throw new ArgumentException("at least one parameter should 1.0f");
        }

        return ToLinear(AlmostEqual(gameGainScaled, 1f, float.Epsilon) ? chatGainScaled - 1 : 1 - gameGainScaled);
    }

    private static bool IsValueInRange(float value, float min, float max) => min <= value && value <= max;

    private static void Validate(ChatMix chatMix)
    {
        ArgumentNullException.ThrowIfNull(chatMix);

        // Both bounds are inclusive.
        if (!IsValueInRange(chatMix.Balance, -1, 1))
        {
            throw new ArgumentOutOfRangeException(nameof(chatMix), chatMix.Balance, $"Balance is out of range [-1.0; 1.0]");
        }
    }

    private void SetIsSoftwareBasedChatMixEnabled(bool isEnabled)
    {
        _isSoftwareBasedChatMixEnabled = isEnabled;
    }

    /// <summary>
    /// Disabling always clears the tracked device, because device defaults to null.
    /// </summary>
    private void SetIsHardwareBasedChatMixEnabled(bool isEnabled, string? device = null)
    {
        _isHardwareBasedChatMixEnabled = isEnabled;
        _chatmixDevice = device;
    }

    private void SendChatMixDataToClient(Guid correlationId)
    {
        var ev = new WebSocketEvent
        {
            Event = EventSonarChatMixData,
            Data = Data with { Id = correlationId }
        };

        try
        {
            // The same data goes out on two channels: the serialized event through the connection
            // manager, then the GG websocket event. A failure is logged, and a failure in the
            // first send skips the second.
            var serialized = JsonConvert.SerializeObject(ev);
            _webSocketConnectionManager.SendMessage(serialized);
            _ggWebSocketService.SendEvent(EventSonarChatMixData, ev.Data);
        }
        catch (Exception e)
        {
            _logger.Error(e, $"There was an error trying to send chatmix data back to the frontend");
        }
    }

    /// <summary>
    /// Maps [-1,1] onto [-1,1] using |s| = 2|b|/(|b|+1), so -0.5 becomes -0.667. Zero is passed
    /// through unchanged to avoid the sign term.
    /// </summary>
    private static float ToScaled(float linearBalance)
        => AlmostEqual(linearBalance, 0f, float.Epsilon)
            ? linearBalance
            : Sign(linearBalance) * AttenuationCurveCoefficient * linearBalance / (linearBalance + Sign(linearBalance) * 1);

    /// <summary>
    /// Inverse of ToScaled: |b| = |s|/(2-|s|), so 0.667 returns to 0.5 and 1 returns to 1.
    /// </summary>
    private static float ToLinear(float scaledBalance)
        => AlmostEqual(scaledBalance, 0f, float.Epsilon)
            ? scaledBalance
            : Sign(scaledBalance) * -1 * scaledBalance / (scaledBalance + Sign(scaledBalance) * -AttenuationCurveCoefficient);
}
