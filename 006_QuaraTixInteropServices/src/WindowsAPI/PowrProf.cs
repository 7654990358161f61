using System.Runtime.InteropServices;

namespace QuaraTix.Interop.Services.WindowsAPI;

/// <summary>
/// powrprof.dll: suspend and resume notifications.
/// </summary>
public static class PowrProf
{
    /// <summary>
    /// Called with a PBT_ power event type; returns 0.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int DeviceNotifyCallbackRoutine(IntPtr context, int type, IntPtr setting);

    [StructLayout(LayoutKind.Sequential)]
    public struct DeviceNotifySubscribeParameters
    {
        public DeviceNotifyCallbackRoutine Callback;
        public IntPtr Context;
    }

    [DllImport("powrprof.dll")]
    public static extern uint PowerRegisterSuspendResumeNotification(uint flags, ref DeviceNotifySubscribeParameters recipient, ref IntPtr registrationHandle);

    [DllImport("powrprof.dll")]
    public static extern uint PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle);
}
