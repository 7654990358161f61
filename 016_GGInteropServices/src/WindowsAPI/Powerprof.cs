using System;
using System.Runtime.InteropServices;

namespace GG.Interop.Services.WindowsAPI;

/// <summary>
/// The powrprof suspend/resume registration and the power broadcast structures.
/// </summary>
public static class Powerprof
{
    public delegate uint DEVICE_NOTIFY_CALLBACK_ROUTINE(IntPtr context, uint type, IntPtr setting);

    [StructLayout(LayoutKind.Sequential)]
    public struct DeviceNotifySubscribeParameters
    {
        public DEVICE_NOTIFY_CALLBACK_ROUTINE Callback;
        public IntPtr Context;
    }

    /// <summary>
    /// POWERBROADCAST_SETTING: Data is the first byte of the setting's value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PowerBroadcastSetting
    {
        public Guid PowerSetting;
        public uint DataLength;
        public byte Data;
    }

    [DllImport("powrprof.dll", SetLastError = true)]
    internal static extern uint PowerRegisterSuspendResumeNotification(uint flags, ref DeviceNotifySubscribeParameters recipient, out IntPtr registrationHandle);

    [DllImport("powrprof.dll", SetLastError = true)]
    internal static extern uint PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle);
}
