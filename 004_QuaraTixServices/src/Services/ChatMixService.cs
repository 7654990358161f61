/*
 * Keeps one chat mix balance between -1 (chat favoured) and 1 (game favoured) and stores it in the
 * audio repository as two linear gains, one for the game stream and one for the chat capture
 * stream. UpdateChatMixState decides from the helper's device IDs and features whether chat mix is
 * driven by hardware, is user-settable, or is off, and this decision is re-run whenever the helper
 * reports a device change. Device input goes through ToBalance and user input is used as given;
 * both reach SetChatmix, which maps the balance through a curve and writes the gains. Data reads
 * the gains back through the inverse curve, and the result is pushed to the frontend over the web
 * socket. ChatMixStatusChanged is raised after each re-evaluation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Services.ChatMix.ChatMixDeviceHelper;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Sockets.Models;
using static QuaraTix.Services.Utils.Math;

namespace QuaraTix.Services.Services
{
    using ChatMix = QuaraTix.Models.AudioSettings.ChatMix;

    public class ChatMixService : IChatMixService
    {
        /// <summary>
        /// Shapes the curve in ToScaled and ToLinear; with 2, a linear balance of 0.5 scales to
        /// 2*0.5/1.5 ≈ 0.667.
        /// </summary>
        private const float AttenuationCurveCoefficient = 2.0f;

        private const string SonarEventChatMixData = "SONAR_EVENT_CHATMIX_DATA";

        private const string GameRepositoryId = "Game";
        private const string ChatRepositoryId = "ChatRender";
        private const string OutOfRangeErrorMessage = "Out of range [0.0; 1.0]";

        private readonly IAudioRepository _audioRepository;
        private readonly Sockets.Server.IWebSocketConnectionManager _webSocketConnectionManager;
        private readonly ILogger _logger;
        private readonly IAnalyticsService _analyticsService;
        private readonly IChatMixDeviceHelper _chatMixDeviceHelper;

        /// <summary>
        /// Game device ID that hardware chat mix follows; it is null whenever hardware chat mix is
        /// off.
        /// </summary>
        private string _chatmixDevice;
        private bool _isSoftwareBasedChatMixEnabled;
        private bool _isHardwareBasedChatMixEnabled;
        /// <summary>
        /// NoDevice, DeviceMismatch, Supported (hardware-driven) or Unsupported (user-settable), as
        /// chosen by UpdateChatMixState.
        /// </summary>
        private ChatMixState _state;

        public ChatMixService(
            IAudioRepository audioRepository,
            Sockets.Server.IWebSocketConnectionManager webSocketConnectionManager,
            ILogger logger,
            IAnalyticsService analyticsService,
            IChatMixDeviceHelper chatMixDeviceHelper)
        {
            _audioRepository = audioRepository ?? throw new ArgumentNullException(nameof(audioRepository));
            _webSocketConnectionManager = webSocketConnectionManager ??
                                          throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _chatMixDeviceHelper = chatMixDeviceHelper ?? throw new ArgumentNullException(nameof(chatMixDeviceHelper));

            _chatMixDeviceHelper.DeviceOrDependencyChanged += OnDeviceOrDependencyChanged;

            // Runs before any event arrives, and may already write neutral gains through
            // DisableChatmix.
            UpdateChatMixState();
        }

        private void OnDeviceOrDependencyChanged(object sender, EventArgs e)
        {
            CheckAndSetChatMixStatus();
        }

        /// <summary>
        /// Rebuilt on each read from the stored gains. Game 0.333 with chat 1 gives 1 - 0.333 =
        /// 0.667, and ToLinear turns that back into 0.5. It throws when the stored gains are
        /// outside 0 to 1 or neither is 1.
        /// </summary>
        public ChatMix Data => new()
        {
            Balance = ToLinearBalance(_audioRepository.GetChatMixGainLin(GameRepositoryId),
                _audioRepository.GetCaptureChatMixGainLin(ChatRepositoryId)),
            State = _state
        };

        private void CheckAndSetChatMixStatus()
        {
            // Order matters: the state is recomputed first, so the frontend and then the
            // subscribers, which re-fetch device values, see the new state.
            UpdateChatMixState();
            SendChatMixDataToClient();
            ChatMixStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetChatMixFromDevice(ISet<string> mmDeviceIds, float gameGainPercentage, float chatGainPercentage)
        {
            using (_logger.TimeAnalysis())
            {
                // Both flags are set together only in the Supported state, so every other state
                // makes device input read-only.
                if (!_isSoftwareBasedChatMixEnabled || !_isHardwareBasedChatMixEnabled)
                {
                    throw new ReadonlyResourceException("ChatMix balance");
                }

                ArgumentNullException.ThrowIfNull(mmDeviceIds, nameof(mmDeviceIds));
                // Devices other than the one hardware chat mix follows are ignored without error.
                if (!mmDeviceIds.Contains(_chatmixDevice))
                {
                    return;
                }

                var chatMixData = new ChatMix
                {
                    Balance = ToBalance(gameGainPercentage, chatGainPercentage)
                };

                // Read before writing, so the analytics event can report both old and new balance.
                var previousValue = Data.Balance;

                SetChatmix(chatMixData);
                TrackChatmixChange(chatMixData, previousValue);
                SendChatMixDataToClient();
            }
        }

        public void SetChatMixFromUser(ChatMix data)
        {
            using (_logger.TimeAnalysis())
            {
                ArgumentNullException.ThrowIfNull(data, nameof(data));

                // The user may set the balance only when the device is present but not
                // hardware-driven; Supported, NoDevice and DeviceMismatch all reject it. Unlike
                // the device path, nothing is pushed to the frontend here.
                if (_state != ChatMixState.Unsupported)
                {
                    throw new ReadonlyResourceException("ChatMix balance");
                }

                SetChatmix(data);
            }
        }

        private void TrackChatmixChange(ChatMix data, float valueOld)
        {
            // Any failure is swallowed, so analytics problems never stop a balance change that has
            // already been applied.
            try
            {
                AudioDevice chatDevice = _chatMixDeviceHelper.GetChatAudioDevice();
                if (chatDevice != null)
                {
                    _analyticsService.Track(
                        AnalyticsEvent.CreateChatMixBalanceChangeFromDeviceEvent(
                            chatDevice.FriendlyName,
                            valueOld,
                            data.Balance)
                    );
                }
            }
            catch (Exception)
            {
            }
        }

        public event EventHandler ChatMixStatusChanged;

        private void UpdateChatMixState()
        {
            (string gameDeviceId, string chatDeviceId, bool isVirtualDevices) = _chatMixDeviceHelper.GetAudioDeviceIds();
            // Both empty means no device. If only one is empty, the IDs differ and the next check
            // reports a mismatch.
            if (gameDeviceId.Length == 0 && chatDeviceId.Length == 0)
            {
                DisableChatmix();
                _state = ChatMixState.NoDevice;
                return;
            }

            if (!gameDeviceId.Equals(chatDeviceId, StringComparison.InvariantCulture))
            {
                DisableChatmix();
                _state = ChatMixState.DeviceMismatch;
                return;
            }

            var deviceFeatures = _chatMixDeviceHelper.GetDeviceFeatures(gameDeviceId).ToHashSet();
            var deviceWithOnTopSoftware = deviceFeatures.Contains(Feature.OnTopPlayback);
            var onTopAudioActive = deviceFeatures.Contains(Feature.OnTopPlaybackActive);
            // Hardware chat mix needs an on-top playback feature and a non-virtual device;
            // otherwise the device is user-settable.
            if ((deviceWithOnTopSoftware || onTopAudioActive) && !isVirtualDevices)
            {
                SetIsHardwareBasedChatMixEnabled(true, gameDeviceId);
            }
            else
            {
                SetIsHardwareBasedChatMixEnabled(false);
            }
            _state = _isHardwareBasedChatMixEnabled ? ChatMixState.Supported : ChatMixState.Unsupported;

            // Reached only when both IDs match, so the software flag is true in the Supported and
            // Unsupported states and false in the others.
            SetIsSoftwareBasedChatMixEnabled(true);
        }

        private void DisableChatmix()
        {
            SetIsSoftwareBasedChatMixEnabled(false);
            SetIsHardwareBasedChatMixEnabled(false);

            // Balance 0 maps to gains of 1 and 1, leaving both streams unattenuated.
            var chatMix = new ChatMix { Balance = 0 };
            SetChatmix(chatMix);
        }

        private void SetChatmix(ChatMix chatMixData)
        {
            Validate(chatMixData);

            float balance = ToScaled(chatMixData.Balance);
            // One side is always 1 after clamping. Linear 0.5 scales to 0.667, giving game 0.333
            // and chat 1; linear -0.5 gives game 1 and chat 0.333.
            var effectiveGameGainMultilier = Math.Clamp(1f - balance, 0f, 1f);
            var effectiveChatGainMultiplier = Math.Clamp(1f + balance, 0f, 1f);

            _audioRepository.SetChatMixGainLin(GameRepositoryId, effectiveGameGainMultilier);
            _audioRepository.SetCaptureChatMixGainLin(ChatRepositoryId, effectiveChatGainMultiplier);
        }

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

            // Exactly one stream is attenuated at a time, so the other must sit at full gain.
            if (!AlmostEqual(gameGainLin, 1f) && !AlmostEqual(chatGainLin, 1f))
            {
                throw new ArgumentException("at least one parameter should 1.0f");
            }

            // Game 0.4 with chat 1 gives 0.6; game 1 with chat 0.4 gives -0.6; both at 1 give 0.
            // The result is used as a linear balance without passing through ToLinear.
            return !AlmostEqual(gameGainLin, 1f) ? 1f - gameGainLin : chatGainLin - 1f;
        }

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

            if (!AlmostEqual(gameGainScaled, 1f) && !AlmostEqual(chatGainScaled, 1f))
            {
                throw new ArgumentException("at least one parameter should 1.0f");
            }

            // Inverse of the gain split in SetChatmix followed by the inverse curve, so Data
            // returns the balance that was last set.
            return ToLinear(AlmostEqual(gameGainScaled, 1f) ? chatGainScaled - 1f : 1f - gameGainScaled);
        }

        private static bool IsValueInRange(float value, float min, float max)
        {
            return min <= value && value <= max;
        }

        private static void Validate(ChatMix chatMix)
        {
            ArgumentNullException.ThrowIfNull(chatMix, nameof(chatMix));
            if (!IsValueInRange(chatMix.Balance, -1.0f, 1.0f))
            {
                throw new ArgumentOutOfRangeException(nameof(chatMix), chatMix.Balance,
                    "Balance is out of range [-1.0; 1.0]");
            }
        }

        private void SetIsSoftwareBasedChatMixEnabled(bool isEnabled)
        {
            _isSoftwareBasedChatMixEnabled = isEnabled;
        }

        private void SetIsHardwareBasedChatMixEnabled(bool isEnabled, string device = null)
        {
            _isHardwareBasedChatMixEnabled = isEnabled;
            _chatmixDevice = device;
        }

        /// <summary>
        /// Data is evaluated outside the try, so exceptions from reading the gains escape; only
        /// serialisation and sending are caught and logged.
        /// </summary>
        private void SendChatMixDataToClient()
        {
            var socketData = new WebSocketEvent
            {
                Event = SonarEventChatMixData,
                Data = Data
            };
            try
            {
                var socketMessageStr = JsonConvert.SerializeObject(socketData);
                _webSocketConnectionManager.SendMessage(socketMessageStr);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "There was an error trying to send chatmix data back to the frontend");
            }
        }

        private static float ToScaled(float linearBalance)
        {
            if (AlmostEqual(linearBalance, 0))
            {
                return linearBalance;
            }

            // For l > 0 this is 2l/(l+1), and for l < 0 it is -2l/(l-1), so 1 maps to 1, -1 to -1,
            // and ±0.5 to about ±0.667.
            return Math.Sign(linearBalance) * AttenuationCurveCoefficient * linearBalance /
                   (linearBalance + Math.Sign(linearBalance) * 1f);
        }

        private static float ToLinear(float scaledBalance)
        {
            if (AlmostEqual(scaledBalance, 0))
            {
                return scaledBalance;
            }

            // Exact inverse of ToScaled: for s > 0 it is s/(2-s), so 0.667 gives 0.5, and for s <
            // 0 it is s/(s+2).
            return Math.Sign(scaledBalance) * -1f * scaledBalance /
                (scaledBalance + Math.Sign(scaledBalance) * -AttenuationCurveCoefficient);
        }
    }
}
