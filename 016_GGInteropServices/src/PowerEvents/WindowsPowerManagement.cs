/*
 * Passes power-notification registration to User32 and Powerprof; the handle returned by each
 * register call is the one its matching unregister call needs.
 */
using GG.Interop.Services.WindowsAPI;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace GG.Interop.Services.PowerEvents;

/// <summary>
/// Windows power management service implementation that wraps Windows APIs for power event handling.
/// Excluded from code coverage as it's a thin wrapper around Windows interop calls.
/// </summary>
[ExcludeFromCodeCoverage]
public class WindowsPowerManagement : IWindowsPowerManagement
{
    public IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags)
    {
        return User32.RegisterPowerSettingNotification(hRecipient, ref PowerSettingGuid, Flags);
    }
    
    public bool UnregisterPowerSettingNotification(IntPtr Handle)
    {
        return User32.UnregisterPowerSettingNotification(Handle);
    }

    /// <summary>
    /// Packs the callback and context into the subscribe-parameters struct passed by ref. The
    /// caller must keep the delegate referenced until it unregisters, because the native side holds
    /// only a pointer to it. The result is a Win32 error code, zero on success.
    /// </summary>
    public uint PowerRegisterSuspendResumeNotification(uint Flags, Powerprof.DEVICE_NOTIFY_CALLBACK_ROUTINE callbackRoutine, IntPtr context, out IntPtr RegistrationHandle)
    {
        var parameters = new Powerprof.DeviceNotifySubscribeParameters
        {
            Callback = callbackRoutine,
            Context = context,
        };
        
        return Powerprof.PowerRegisterSuspendResumeNotification(Flags, ref parameters, out RegistrationHandle);
    }
    
    public uint PowerUnregisterSuspendResumeNotification(IntPtr RegistrationHandle)
    {
        return Powerprof.PowerUnregisterSuspendResumeNotification(RegistrationHandle);
    }

    /// <summary>
    /// Copies the setting struct out of a power-broadcast lParam, which must point at a structure
    /// with that layout.
    /// </summary>
    public Powerprof.PowerBroadcastSetting PtrToPowerBroadcastSetting(IntPtr lParam)
    {
        return Marshal.PtrToStructure<Powerprof.PowerBroadcastSetting>(lParam);
    }
    
}
