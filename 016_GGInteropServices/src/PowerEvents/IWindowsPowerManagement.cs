/*
 * Abstracts the power-notification calls so callers can register for power-setting and
 * suspend/resume events, unregister with the handle they got back, and decode broadcast payloads.
 */
using GG.Interop.Services.WindowsAPI;
using System;

namespace GG.Interop.Services.PowerEvents;

public interface IWindowsPowerManagement
{
    IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);
    bool UnregisterPowerSettingNotification(IntPtr Handle);
    uint PowerRegisterSuspendResumeNotification(uint Flags, Powerprof.DEVICE_NOTIFY_CALLBACK_ROUTINE callbackRoutine, IntPtr context, out IntPtr RegistrationHandle);
    uint PowerUnregisterSuspendResumeNotification(IntPtr RegistrationHandle);
    Powerprof.PowerBroadcastSetting PtrToPowerBroadcastSetting(IntPtr lParam);
}
