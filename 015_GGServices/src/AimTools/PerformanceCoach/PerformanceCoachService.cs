/*
 * Keeps a background performance coach sub-app running according to one stored on/off flag, and
 * watches one keyboard shortcut slot. Initialize subscribes to the event manager's MessageSent
 * stream, and every message then passes through three handlers in turn. A ready message from the
 * oldGG sub-app relaunches the coach if the flag is on. A disable message for the coach relaunches
 * it up to three times before the flag is switched off. A matching shortcut message is rebroadcast
 * to the Service connection group. UpdateConfig stores the shortcut and the flag, then starts or
 * stops the sub-app. _stateLock serializes the ready and disable handlers with UpdateConfig and
 * Dispose.
 */
using GG.Models.InputLib;
using GG.Services.AppKeyStore;
using GG.Services.EventManager;
using GG.Services.KeyboardShortcuts;
using SteelSeries.GG.Logging;
using GG.Services.OverlayNotification;
using GG.Models.OverlayNotification;
using GG.Services.SubApps;
using GG.Models.WebSocket.Events;
using GG.Models.AppKeyStore;
using GG.Models.AimTools.PerformanceCoach;
using GG.Models.InputLib.Serializable;
using GG.Models.Eventing;
using GG.Services.Socket.Server;
using System.Text.Json;

namespace GG.Services.AimTools.PerformanceCoach;

public class PerformanceCoachService : IPerformanceCoachService
{
    /// <summary>
    /// Key in the "gg" app's key store. GetConfig treats only the exact value "true" as enabled, so
    /// a missing entry or any other text reads as disabled.
    /// </summary>
    private const string AppKeyStoreKeyEnabled = "performanceCoachEnabled";
    private const string OverlayNotificationEnabledName = "overlayPerformanceCoachEnabled";
    private const string OverlayNotificationEnabledTitle = "Performance Coach Enabled";
    /// <summary>
    /// Shortcut slot id that DeployKeyboardShortcut writes to and that IsGameClientShortcut matches
    /// against incoming shortcut messages.
    /// </summary>
    private const int ShortcutIDGameClient = 74;
    /// <summary>
    /// Limit on automatic relaunches triggered by disable messages. Only UpdateConfig resets the
    /// counter.
    /// </summary>
    private const int MaxSubAppDisableRetries = 3;

    private readonly IAppKeyStoreService _appKeyStoreService;
    private readonly IEventManagerService _eventManagerService;
    private readonly IKeyboardShortcutsService _keyboardShortcutsService;
    private readonly ILogger _logger;
    private readonly IOverlayNotificationService _overlayNotificationService;
    private readonly ISubAppsService _subAppsService;

    /// <summary>
    /// Set only after registration succeeds, so a failed registration is tried again on the next
    /// enable.
    /// </summary>
    private bool _overlayNotificationRegistered;
    private bool _isListeningToMessageSentEvent;
    /// <summary>
    /// Written under _stateLock, but read by HandleShortcutEvent without the lock, which is why it
    /// is volatile.
    /// </summary>
    private volatile bool _isShortcutHandlingEnabled;
    private volatile bool _isDisposed;
    /// <summary>
    /// Counts the relaunches caused by disable messages since the last UpdateConfig call.
    /// </summary>
    private int _subAppDisableRetryCount;

    private readonly string[] _launchArgs = ["-mode", "performance-coach", "-background", "-skipPresentationDelays"];
    private readonly object _stateLock = new();

    /// <summary>
    /// MinValue lets the first notification through. _cooldown then spaces later notifications at
    /// least three seconds apart.
    /// </summary>
    private DateTime _lastExecuted = DateTime.MinValue;
    private readonly TimeSpan _cooldown = TimeSpan.FromSeconds(3);

    public PerformanceCoachService(
        IAppKeyStoreService appKeyStoreService,
        IEventManagerService eventManagerService,
        IKeyboardShortcutsService keyboardShortcutsService,
        ILogger logger,
        IOverlayNotificationService overlayNotificationService,
        ISubAppsService subAppsService)
    {
        _appKeyStoreService = appKeyStoreService ?? throw new ArgumentNullException(nameof(appKeyStoreService));
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
        _keyboardShortcutsService = keyboardShortcutsService ?? throw new ArgumentNullException(nameof(keyboardShortcutsService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _overlayNotificationService = overlayNotificationService ?? throw new ArgumentNullException(nameof(overlayNotificationService));
        _subAppsService = subAppsService ?? throw new ArgumentNullException(nameof(subAppsService));
    }

    /// <summary>
    /// Reads the store and the shortcut service fresh on every call, with no caching. Shortcut is
    /// never null: missing or unreadable trigger data becomes an empty ComboTrigger.
    /// </summary>
    public PerformanceCoachConfig GetConfig()
    {
        var storedData = _appKeyStoreService.GetByAppAndKey(Constants.SubApps.GG, AppKeyStoreKeyEnabled);
        var isEnabled = storedData?.Value == "true";

        var shortcut = _keyboardShortcutsService.GetById(ShortcutIDGameClient);

        ComboTrigger? deserializedShortcut = null;
        if (shortcut?.TriggerData != null)
        {
            // Malformed JSON is swallowed, and JSON that deserializes to null also falls through
            // to the empty trigger below.
            try
            {
                deserializedShortcut = JsonSerializer.Deserialize<ComboTrigger>(shortcut.TriggerData);
            }
            catch
            {
            }
        }

        return new PerformanceCoachConfig
        {
            Enabled = isEnabled,
            Shortcut = deserializedShortcut ?? new ComboTrigger()
        };
    }

    /// <summary>
    /// A second call, or a call after Dispose, does nothing, so the handler is never attached
    /// twice.
    /// </summary>
    public void Initialize()
    {
        lock (_stateLock)
        {
            if (_isDisposed || _isListeningToMessageSentEvent)
            {
                return;
            }

            _logger.Debug($"{Constants.SubApps.PERFORMANCE_COACH}: Initializing Performance Coach Service");

            _eventManagerService.MessageSent += HandleMessageSentEvent;
            _isListeningToMessageSentEvent = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// _isDisposed is set first under the lock, so any handler that takes the lock afterwards
    /// returns early. Disposing stops shortcut handling and detaches the handler, but does not call
    /// DisableSubApp.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        lock (_stateLock)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            if (disposing)
            {
                UnRegisterShortcutListener();

                if (_isListeningToMessageSentEvent)
                {
                    _eventManagerService.MessageSent -= HandleMessageSentEvent;
                    _isListeningToMessageSentEvent = false;
                }
            }
        }
    }

    /// <summary>
    /// The ready and disable handlers each take _stateLock separately. The shortcut handler takes
    /// no lock.
    /// </summary>
    private void HandleMessageSentEvent(object? sender, EventMessageSentEventArgs eventArgs)
    {
        HandleSubAppReadyEvent(eventArgs);
        HandleSubAppDisableEvent(eventArgs);
        HandleShortcutEvent(eventArgs);
    }

    /// <summary>
    /// Treats a disable message for the coach, while the flag is still on, as an unwanted stop.
    /// With a limit of 3, the first three such messages raise the count to 1, 2 and 3 and relaunch
    /// each time. The fourth finds the count at 3, stores "false" and stops shortcut handling
    /// without relaunching.
    /// </summary>
    private void HandleSubAppDisableEvent(EventMessageSentEventArgs eventArgs)
    {
        lock (_stateLock)
        {
            if (_isDisposed || eventArgs.Message.Event != Models.WebSocket.Events.SubAppDisableMessage.s_subAppDisable)
            {
                return;
            }

            if (eventArgs.Message.Data is not IDictionary<string, object> data)
            {
                return;
            }

            // A missing key leaves subAppName null, which fails the comparison below.
            _ = data.TryGetValue("subAppName", out object? subAppName);

            if (subAppName as string != Constants.SubApps.PERFORMANCE_COACH)
            {
                return;
            }

            var config = GetConfig();

            if (config.Enabled)
            {
                if (_subAppDisableRetryCount >= MaxSubAppDisableRetries)
                {
                    _logger.Warning($"{Constants.SubApps.PERFORMANCE_COACH}: Re-enable retry limit reached ({MaxSubAppDisableRetries}). Disabling feature in app key store.");
                    _appKeyStoreService.CreateOrUpdate(Constants.SubApps.GG, AppKeyStoreKeyEnabled, "false");
                    UnRegisterShortcutListener();
                    return;
                }

                _subAppDisableRetryCount++;
                EnableFeature();
            }
        }
    }

    /// <summary>
    /// Relaunches the coach when oldGG reports ready and the flag is on. This path leaves the retry
    /// count unchanged.
    /// </summary>
    private void HandleSubAppReadyEvent(EventMessageSentEventArgs eventArgs)
    {
        lock (_stateLock)
        {
            if (_isDisposed || eventArgs.Message.Event != Models.WebSocket.Events.SubAppReadyMessage.s_subAppReady)
            {
                return;
            }

            if (!IsOldGGSubApp(eventArgs.Message.Data))
            {
                return;
            }

            var config = GetConfig();

            if (config.Enabled)
            {
                EnableFeature();
            }
        }
    }

    /// <summary>
    /// Callers hold _stateLock. Overlay registration and shortcut handling are switched on only if
    /// the launch call did not throw.
    /// </summary>
    private void EnableFeature()
    {
        if (!TryEnableSubApp())
        {
            return;
        }

        EnsureOverlayNotificationRegistered();
        RegisterShortcutListener();
    }

    /// <summary>
    /// Any exception becomes a logged error and a false result.
    /// </summary>
    private bool TryEnableSubApp()
    {
        try
        {
            _subAppsService.EnableSubApp(Constants.SubApps.PERFORMANCE_COACH, _launchArgs);
            return true;
        }
        catch (Exception e)
        {
            _logger.Error($"{Constants.SubApps.PERFORMANCE_COACH}: Could not enable sub-app: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// A failed check counts as not running, so UpdateConfig then tries to launch the sub-app.
    /// </summary>
    private bool TryIsSubAppRunning()
    {
        try
        {
            return _subAppsService.IsSubAppRunning(Constants.SubApps.PERFORMANCE_COACH);
        }
        catch (Exception e)
        {
            _logger.Error($"{Constants.SubApps.PERFORMANCE_COACH}: Could not determine whether sub-app is running: {e.Message}");
            return false;
        }
    }

    private void TryDisableSubApp()
    {
        try
        {
            _subAppsService.DisableSubApp(Constants.SubApps.PERFORMANCE_COACH);
        }
        catch (Exception e)
        {
            _logger.Error($"{Constants.SubApps.PERFORMANCE_COACH}: Could not disable sub-app: {e.Message}");
        }
    }

    /// <summary>
    /// Returns false for a payload that is not a dictionary, or whose name is missing or is not a
    /// string.
    /// </summary>
    private static bool IsOldGGSubApp(object data)
    {
        if (data is not IDictionary<string, object> parsedData)
        {
            return false;
        }

        _ = parsedData.TryGetValue("subAppName", out object? subAppName);

        return subAppName is string subAppNameString && subAppNameString == Constants.SubApps.OLD_GG;
    }

    /// <summary>
    /// A null Shortcut leaves the stored shortcut unchanged. The old flag is read before the new
    /// one is written, so the notification shows only on an off-to-on change. For example, stored
    /// "false" with Enabled true shows the notification, while stored "true" with Enabled true only
    /// re-arms the shortcut and makes sure the sub-app is running.
    /// </summary>
    public void UpdateConfig(PerformanceCoachConfig config)
    {
        lock (_stateLock)
        {
            if (_isDisposed)
            {
                return;
            }

            if (config.Shortcut != null)
            {
                DeployKeyboardShortcut(config.Shortcut);
            }

            var currentConfig = GetConfig();

            // bool.ToString gives "True" or "False", and lowercasing it produces the exact "true"
            // that GetConfig checks for.
            _appKeyStoreService.CreateOrUpdate(Constants.SubApps.GG, AppKeyStoreKeyEnabled, config.Enabled.ToString().ToLowerInvariant());

            if (config.Enabled)
            {
                _subAppDisableRetryCount = 0;
                EnsureOverlayNotificationRegistered();

                if (!currentConfig.Enabled)
                {
                    ShowOverlayNotification();
                }

                RegisterShortcutListener();

                // Launches only when the sub-app is not already running.
                if (!TryIsSubAppRunning())
                {
                    _ = TryEnableSubApp();
                }
            }
            else
            {
                // The flag is already stored as "false", so a disable message arriving after this
                // point finds it off and does not relaunch.
                _subAppDisableRetryCount = 0;
                UnRegisterShortcutListener();
                TryDisableSubApp();
            }
        }
    }

    private void DeployKeyboardShortcut(ComboTrigger shortcut)
    {
        // Copies five fields into a new ComboTrigger before serializing it. Any other ComboTrigger
        // properties keep their defaults in the stored data.
        _keyboardShortcutsService.Assign(new KeyboardShortcut 
        {
            Id = ShortcutIDGameClient,
            DefaultTrigger = string.Empty,
            TriggerData = JsonSerializer.Serialize(new ComboTrigger
            {
                HIDCode = shortcut.HIDCode,
                Page = shortcut.Page,
                Type = shortcut.Type,
                Direction = shortcut.Direction,
                Modifier = shortcut.Modifier
            })
        });
    }

    /// <summary>
    /// Nothing is subscribed here: the flag is the only gate HandleShortcutEvent checks.
    /// </summary>
    private void RegisterShortcutListener()
    {
        _isShortcutHandlingEnabled = true;
    }

    private void UnRegisterShortcutListener()
    {
        _isShortcutHandlingEnabled = false;
    }

    /// <summary>
    /// Runs without _stateLock and relies on the volatile flags. It acts only on shortcut messages
    /// for slot 74 while handling is on.
    /// </summary>
    private void HandleShortcutEvent(EventMessageSentEventArgs eventArgs)
    {
        if (_isDisposed || !_isShortcutHandlingEnabled)
        {
            return;
        }

        if (eventArgs.Message.Event != Models.WebSocket.Events.KeyboardShortcutMessage.s_keyboardShortcut)
        {
            return;
        }

        if (!IsGameClientShortcut(eventArgs.Message.Data))
        {
            return;
        }

        _eventManagerService.SendMessage(Models.WebSocket.Events.PerformanceCoachShortcutExecutedMessage.Build(), ConnectionGroup.Service);
    }

    /// <summary>
    /// The payload must already be a KeyboardShortcutData object, unlike the dictionary payloads
    /// the other handlers read.
    /// </summary>
    private static bool IsGameClientShortcut(object shortcutData)
    {
        if (shortcutData is not KeyboardShortcutMessage.KeyboardShortcutData parsedData)
        {
            return false;
        }

        return parsedData.ShortcutId == ShortcutIDGameClient;
    }

    /// <summary>
    /// Registers one notification overlay that shows for five seconds in the bottom-right corner by
    /// default. An InvalidOperationException is logged and leaves the flag false.
    /// </summary>
    private void EnsureOverlayNotificationRegistered()
    {
        if (_overlayNotificationRegistered)
        {
            return;
        }

        try
        {
            _overlayNotificationService.RegisterOverlays(new RegisterOverlayPayload
            {
                SubAppId = Constants.SubApps.GG,
                ProductName = Constants.SubApps.PERFORMANCE_COACH,
                Overlays =
                [
                    new Overlay
                    {
                        Name = OverlayNotificationEnabledName,
                        Type = OverlayType.Notification,
                        DefaultEnabledValue = true,
                        Duration = 5,
                        DefaultPosition = OverlayPosition.BottomRight
                    }
                ]
            });

            _overlayNotificationRegistered = true;
        }
        catch (InvalidOperationException e)
        {
            _logger.Warning($"{Constants.SubApps.PERFORMANCE_COACH}: Could not register overlay notification: {e.Message}");
        }
    }

    /// <summary>
    /// Calls within three seconds of the last one are dropped: shown at t=0, skipped at t=2s, shown
    /// at t=3s. The timestamp is set before the attempt, so a failed show still starts the
    /// cooldown.
    /// </summary>
    private void ShowOverlayNotification()
    {
        if (DateTime.UtcNow - _lastExecuted < _cooldown)
        {
            return;
        }

        _lastExecuted = DateTime.UtcNow;
        try
        {
            _overlayNotificationService.ShowOverlayByName(Constants.SubApps.PERFORMANCE_COACH, OverlayNotificationEnabledName, new ShowOverlayPayload()
            {
                Title = OverlayNotificationEnabledTitle,
                Icon = OverlayIcon.Coach,
                Color = OverlayColor.Blue,
                Priority = OverlayPriority.Normal,
            });
        }
        catch (Exception e) when (e is InvalidOperationException or HttpRequestException)
        {
            _logger.Warning($"{Constants.SubApps.PERFORMANCE_COACH}: Could not show overlay notification: {e.Message}");
        }
    }
}
