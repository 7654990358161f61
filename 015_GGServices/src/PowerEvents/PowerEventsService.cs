/*
 * Tracks system power changes from two Windows sources and republishes them as .NET events. The
 * constructor starts a background thread that creates a hidden window and pumps its messages,
 * blocks until that window exists, then registers a suspend/resume callback and three
 * power-setting notifications aimed at the window. Power-setting messages flow from WndProc
 * through the Handle*Change methods into onPowerEvent, which raises lid, monitor and away-mode
 * events only when the matching state property actually flips. Suspend and resume arrive through
 * DeviceNotifyCallbackRoutine and raise SleepEvent or WakeEvent directly. Dispose unregisters
 * everything and posts WM_CLOSE so the message loop ends.
 */
using GG.Interop.Services.PowerEvents;
using GG.Models.PowerEvents;
using System.Runtime.InteropServices;
using ILogger = SteelSeries.GG.Logging.ILogger;
using GG.Interop.Services.WindowManagement;
using GG.Interop.Services.WindowsUtility;
using GG.Interop.Services.WindowsAPI;
using static GG.Interop.Services.WindowsAPI.Powerprof;

namespace GG.Services.PowerEvents;

/// <summary>
/// Carries the PowerEventType that triggered an event; a new instance is created for every raise.
/// </summary>
public sealed class PowerEventArgs : EventArgs
{
    public PowerEventType EventType { get; }

    public PowerEventArgs(PowerEventType eventName)
    {
        EventType = eventName;
    }
}

public class PowerEventsService : IPowerEventsService
{
    // Window messages and power broadcast event types.
    private const int WM_CLOSE = 0x0010;
    private const int WM_POWERBROADCAST = 0x0218;
    /// <summary>
    /// PBT_POWERSETTINGCHANGE is compared with the wParam of WM_POWERBROADCAST in WndProc, while
    /// the three APM values are compared with the type argument of the suspend/resume callback
    /// instead.
    /// </summary>
    private const int PBT_POWERSETTINGCHANGE = 0x8013;
    private const int PBT_APMSUSPEND = 0x04;
    private const int PBT_APMRESUMESUSPEND = 0x07;
    private const int PBT_APMRESUMEAUTOMATIC = 0x12;
    private readonly ILogger _logger;
    private readonly IWindowsPowerManagement _win32PowerApi;
    private readonly IWindowManagementService _windowManagementService;
    private readonly IWindowsUtilityService _utilityService;

    /// <summary>
    /// Written by the message thread in MessageThread and read by the constructor thread only after
    /// _windowReady is signalled; if it stays Zero, power-setting registration is skipped.
    /// </summary>
    private IntPtr _handle = IntPtr.Zero;
    /// <summary>
    /// Filled by the out parameter of PowerRegisterSuspendResumeNotification and reset to Zero on
    /// unregister, so a second unsubscribe skips it.
    /// </summary>
    private IntPtr _sleepRegistrationHandle = IntPtr.Zero;
    /// <summary>
    /// Holds only the non-zero handles returned by RegisterPowerSettingNotification, so a failed
    /// registration is never unregistered.
    /// </summary>
    private readonly List<IntPtr> _powerSettingRegistrationHandles = new();

    private readonly User32.WndProc _wndProcDelegate;
    private readonly Powerprof.DEVICE_NOTIFY_CALLBACK_ROUTINE _deviceNotifyCallbackRoutineDelegate;

    private readonly Thread _messageThread;
    /// <summary>
    /// Starts unset and is signalled once by MessageThread after the window handle is stored; this
    /// orders the write of _handle before SubscribeToPowerEvents reads it.
    /// </summary>
    private readonly AutoResetEvent _windowReady = new AutoResetEvent(false);
    private bool _disposed;

    // Define state of system power setting for both AC and battery power
    // https://learn.microsoft.com/en-us/windows/win32/power/system-power-setting-identifiers
    private static readonly Guid s_guidLidSwitchStateChange = new Guid("BA3E0F4D-B817-4094-A2D1-D56379E6A0F3");
    private static readonly Guid s_guidConsoleDisplayState = new Guid("6FE69556-704A-47A0-8F24-C28D936FDA47");
    private static readonly Guid s_guidSystemAwayMode = new Guid("98A7F580-01F7-48AA-9C0F-44352C29E5C0");

    // Define events for power state changes
    public event EventHandler<PowerEventArgs>? SleepEvent;
    public event EventHandler<PowerEventArgs>? WakeEvent;
    public event EventHandler<PowerEventArgs>? MonitorOffEvent;
    public event EventHandler<PowerEventArgs>? MonitorOnEvent;
    public event EventHandler<PowerEventArgs>? LidClosedEvent;
    public event EventHandler<PowerEventArgs>? LidOpenedEvent;
    public event EventHandler<PowerEventArgs>? EnterAwayModeEvent;
    public event EventHandler<PowerEventArgs>? LeaveAwayModeEvent;

    /// <summary>
    /// The starting values are the assumed state, and onPowerEvent compares against them. For
    /// example, a first lid notification with Data 1 maps to LidOpened while IsLidOpen is already
    /// true, so no event is raised.
    /// </summary>
    public bool IsLidOpen { get; private set; } = true;
    public bool IsMonitorOn { get; private set; } = true;
    public bool IsAway { get; private set; }

    // Initialize PowerEventsService class.
    // Create a hidden window to listen for messages and register for power notifications.
    public PowerEventsService(
        ILogger logger,
        IWindowsPowerManagement win32PowerApi,
        IWindowManagementService windowManagementService,
        IWindowsUtilityService windowsUtilityService)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _win32PowerApi = win32PowerApi ?? throw new ArgumentNullException(nameof(win32PowerApi));
        _windowManagementService = windowManagementService ?? throw new ArgumentNullException(nameof(windowManagementService));
        _utilityService = windowsUtilityService ?? throw new ArgumentNullException(nameof(windowsUtilityService));

        // Store delegate instances as fields to prevent garbage collection
        _wndProcDelegate = WndProc;
        _deviceNotifyCallbackRoutineDelegate = DeviceNotifyCallbackRoutine;

        // Start the message pump on a new thread
        _messageThread = new Thread(MessageThread) {
            IsBackground = true,
            Name = "PowerEventsMessageThread"
        };
        // WaitOne blocks the constructor until the new thread has created the window; without it,
        // SubscribeToPowerEvents could see _handle as Zero and skip all power-setting
        // registrations.
        _messageThread.Start();
        _windowReady.WaitOne();

        // Register for power notifications
        SubscribeToPowerEvents();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag is set before the cleanup work, so a throw during cleanup never leads to a
        // second attempt.
        if (_disposed) return;
        _disposed = true;

        _logger.Debug("Disposing PowerEventsService.");
        try
        {
            // Unregister all power notifications if not already done
            UnsubscribeFromPowerEvents();

            // Best-effort: wait briefly for message thread to exit to avoid zombie threads
            if (disposing && _messageThread != null && _messageThread.IsAlive)
            {
                // The WM_CLOSE posted by UnsubscribeFromPowerEvents makes WndProc post a quit
                // message, which ends the GetMessage loop and the thread. The join waits at most
                // five seconds, and a timeout is only logged.
                if (!_messageThread.Join(TimeSpan.FromSeconds(5)))
                {
                    _logger.Debug("PowerEventsService message thread did not exit within timeout.");
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed so Dispose itself does not throw.
            _logger.Debug($"Exception during PowerEventsService.Dispose: {ex}");
        }
    }

    /// <summary>
    /// Returns false for any other GUID so WndProc can try the next handler. Data 0 maps to
    /// MonitorOff and any non-zero value, such as 1 or 2, maps to MonitorOn.
    /// </summary>
    private bool HandleConsoleDisplayStateChange(PowerBroadcastSetting powerSettingData)
    {
        if (powerSettingData.PowerSetting != s_guidConsoleDisplayState) return false;

        var eventType = powerSettingData.Data == 0 ? PowerEventType.MonitorOff : PowerEventType.MonitorOn;
        onPowerEvent(eventType);
        return true;
    }

    private bool HandleLidStateChange(PowerBroadcastSetting powerSettingData)
    {
        if (powerSettingData.PowerSetting != s_guidLidSwitchStateChange) return false;

        // "Lid open"/"Lid closed"
        var eventType = powerSettingData.Data == 0 ? PowerEventType.LidClosed : PowerEventType.LidOpened;
        onPowerEvent(eventType);
        return true;
    }

    private bool HandleAwayStateChange(PowerBroadcastSetting powerSettingData)
    {
        if (powerSettingData.PowerSetting != s_guidSystemAwayMode) return false;

        // "On" or "off" (enter away mode or exit away mode)
        var eventType = powerSettingData.Data == 0 ? PowerEventType.LeaveAwayMode : PowerEventType.EnterAwayMode;
        onPowerEvent(eventType);
        return true;
    }

    /// <summary>
    /// Acts on edges only: each case updates the property before raising, so handlers that read it
    /// see the new value, and a repeated identical notification raises nothing. Suspend and Resume
    /// have no case here and pass through silently.
    /// </summary>
    private void onPowerEvent(PowerEventType powerEvent)
    {
        switch (powerEvent)
        {
            case PowerEventType.LidClosed:
                if (IsLidOpen)
                {
                    IsLidOpen = false;
                    LidClosedEvent?.Invoke(this, new PowerEventArgs(PowerEventType.LidClosed));
                }

                break;

            case PowerEventType.LidOpened:
                if (!IsLidOpen)
                {
                    IsLidOpen = true;
                    LidOpenedEvent?.Invoke(this, new PowerEventArgs(PowerEventType.LidOpened));
                }

                break;

            case PowerEventType.MonitorOff:
                if (IsMonitorOn)
                {
                    IsMonitorOn = false;
                    MonitorOffEvent?.Invoke(this, new PowerEventArgs(PowerEventType.MonitorOff));
                }

                break;

            case PowerEventType.MonitorOn:
                if (!IsMonitorOn)
                {
                    IsMonitorOn = true;
                    MonitorOnEvent?.Invoke(this, new PowerEventArgs(PowerEventType.MonitorOn));
                }

                break;

            case PowerEventType.LeaveAwayMode:
                if (IsAway)
                {
                    IsAway = false;
                    LeaveAwayModeEvent?.Invoke(this, new PowerEventArgs(PowerEventType.LeaveAwayMode));
                }

                break;

            case PowerEventType.EnterAwayMode:
                if (!IsAway)
                {
                    IsAway = true;
                    EnterAwayModeEvent?.Invoke(this, new PowerEventArgs(PowerEventType.EnterAwayMode));
                }

                break;
        }
    }

    // Define a Win32 Window Procedure for a new window class used for receiving power messages.
    private IntPtr WndProc(IntPtr hWnd, uint msg, UIntPtr wParam, IntPtr lParam)
    {
        // Message 2 and WM_CLOSE both post a quit message with code 0, which makes GetMessage in
        // MessageThread return false. WM_POWERBROADCAST returns Zero whether or not a handler
        // matched, and every other message goes to DefWindowProcW.
        switch (msg)
        {
            case 2:
            case WM_CLOSE:
                _logger.Debug("Closing PowerEvents message loop.");
                _windowManagementService.PostQuitMessage(0);
                break;

            case WM_POWERBROADCAST:
                // WM_POWERBROADCAST is sent when a power event occurs, and the wParam is the event type
                if (wParam.ToUInt32() == PBT_POWERSETTINGCHANGE)
                {
                    // lParam points to a power broadcast setting structure.
                    // https://learn.microsoft.com/en-us/windows/win32/power/power-setting-guids
                    var powerSettingData = _win32PowerApi.PtrToPowerBroadcastSetting(lParam);

                    // Each handler matches only its own GUID, so at most one acts per message; an
                    // unrecognised GUID falls through and is ignored.
                    if (HandleConsoleDisplayStateChange(powerSettingData)) break;
                    if (HandleLidStateChange(powerSettingData)) break;
                    if (HandleAwayStateChange(powerSettingData)) break;
                }

                break;

            default:
                return _windowManagementService.DefWindowProcW(hWnd, msg, wParam, lParam);
        }

        return IntPtr.Zero;
    }

    // Define the message thread that receives the power messages and posts them to this class.
    private void MessageThread()
    {
        // Creating the window on this thread ties its messages to this thread's queue, which the
        // loop below pumps, so WndProc and the lid, monitor and away events run here.
        _handle = _windowManagementService.RegisterAndCreateWindow(
                _wndProcDelegate,
                "SteelSeriesGGEZPowerEvents");

        // Signalled even when the returned handle is Zero, so the constructor never waits on a
        // failed creation result.
        _windowReady.Set();
        var msg = new User32.Msg();

        while (true)
        {
            // The zero filter and the 0, 0 range retrieve every message for this thread; the loop
            // exits once GetMessage returns false after the quit message.
            if (!_windowManagementService.GetMessage(out msg, IntPtr.Zero, 0, 0)) break;
            _windowManagementService.TranslateMessage(ref msg);
            _windowManagementService.DispatchMessageW(ref msg);
        }
    }

    /// <summary>
    /// The suspend/resume callback needs no window, so it is registered even when _handle is Zero;
    /// only the power-setting registrations depend on the window.
    /// </summary>
    private void SubscribeToPowerEvents()
    {
        // Register for power notifications
        var result = _win32PowerApi.PowerRegisterSuspendResumeNotification(
            Win32PowerConstants.DEVICE_NOTIFY_CALLBACK,
            _deviceNotifyCallbackRoutineDelegate,
            IntPtr.Zero,
            out _sleepRegistrationHandle
        );
        // A failure is only logged, and the service then simply never raises SleepEvent or
        // WakeEvent.
        if (result != Win32PowerConstants.ERROR_SUCCESS)
        {
            _logger.Error($"PowerRegisterSuspendResumeNotification failed with error code: {result}");
        }
        else
        {
            _logger.Debug($"PowerRegisterSuspendResumeNotification successfully registered for suspend/resume notifications.");
        }

        // Register for specific power setting notifications
        if (_handle == IntPtr.Zero)
        {
            // Without the window, lid, monitor and away events never fire, and the state
            // properties keep their starting values.
            _logger.Debug("Window handle not available when attempting to register power setting notifications.");
            return; // Ensure the window handle is valid
        }

        RegisterPowerSettingNotificationHelper(s_guidLidSwitchStateChange);
        RegisterPowerSettingNotificationHelper(s_guidConsoleDisplayState);
        RegisterPowerSettingNotificationHelper(s_guidSystemAwayMode);
    }

    /// <summary>
    /// A Zero handle means failure, and the error code is read immediately so no other call can
    /// overwrite it. A failure for one GUID does not stop registration of the others.
    /// </summary>
    private void RegisterPowerSettingNotificationHelper(Guid eventGuid)
    {
        var handle = _win32PowerApi.RegisterPowerSettingNotification(_handle, ref eventGuid, 0);
        if (handle == IntPtr.Zero)
        {
            var lastError = _utilityService.GetLastWin32Error();
            _logger.Error($"RegisterPowerSettingNotification failed with error code: {lastError}");
        }
        else
        {
            _powerSettingRegistrationHandles.Add(handle);
        }
    }

    // Unregister for power notifications
    private void UnsubscribeFromPowerEvents()
    {
        // Unregister for suspend/resume notifications
        if (_sleepRegistrationHandle != IntPtr.Zero)
        {
            _win32PowerApi.PowerUnregisterSuspendResumeNotification(_sleepRegistrationHandle);
            _logger.Debug("Unregistered from suspend/resume notifications.");
            _sleepRegistrationHandle = IntPtr.Zero;
        }

        // Unregister from all power setting notifications
        foreach (var handle in _powerSettingRegistrationHandles)
        {
            // A per-handle try ensures one failing unregistration does not stop the remaining
            // ones; a false return logs the last Win32 error.
            try
            {
                if (handle != IntPtr.Zero && _win32PowerApi.UnregisterPowerSettingNotification(handle))
                {
                    _logger.Debug($"Unregistered power setting notification handle: {handle}");
                }
                else
                {
                    var lastError = _utilityService.GetLastWin32Error();
                    _logger.Error($"UnregisterPowerSettingNotification failed with error code: {lastError} for handle: {handle}");
                }
            }
            catch (Exception ex)
            {
                _logger.Debug($"Exception while unregistering power setting handle {handle}: {ex}");
            }
        }
        // The list is emptied even if some unregistrations failed, so a later call does not retry
        // them.
        _powerSettingRegistrationHandles.Clear();

        // Close the hidden window to end the message loop
        _windowManagementService.PostMessageW(_handle, WM_CLOSE, 0, 0);
    }

    // Define a native Win32 procedure that is called when a suspend/resume notification is received.
    private uint DeviceNotifyCallbackRoutine(IntPtr context, uint type, IntPtr setting)
    {
        // These events bypass onPowerEvent, so there is no state property and no duplicate
        // suppression: every suspend or automatic resume notification raises its event. The
        // callback returns ERROR_SUCCESS for every type.
        switch (type)
        {
            case PBT_APMSUSPEND:
                SleepEvent?.Invoke(this, new PowerEventArgs(PowerEventType.Suspend));
                break;

            case PBT_APMRESUMEAUTOMATIC:
                WakeEvent?.Invoke(this, new PowerEventArgs(PowerEventType.Resume));
                break;
            case PBT_APMRESUMESUSPEND:
                // No event is raised for this type
                break;
            default:
                _logger.Debug($"Received power event type: {type}");
                break;
        }


        return Win32PowerConstants.ERROR_SUCCESS;
    }
}
