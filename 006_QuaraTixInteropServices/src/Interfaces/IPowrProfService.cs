using QuaraTix.Interop.Services.WindowsAPI;

namespace QuaraTix.Interop.Services.Interfaces;

/// <summary>
/// Registration for the system's suspend and resume notifications.
/// </summary>
public interface IPowrProfService
{
    uint PowerRegisterSuspendResumeNotification(uint flags, ref PowrProf.DeviceNotifySubscribeParameters recipient, ref IntPtr registrationHandle);

    uint PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle);
}
