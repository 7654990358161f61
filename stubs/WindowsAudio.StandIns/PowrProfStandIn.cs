// Stand-in for powrprof.dll's suspend and resume registration, which this machine lacks: it keeps
// the registered callback, which no power event reaches here. The handle stays 0, since
// PowerMonitoringService frees a non-zero handle as memory of its own.
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.WindowsAPI;

namespace WindowsAudio.StandIns;

public class PowrProfStandIn : IPowrProfService
{
    private const uint ErrorInvalidHandle = 6;

    private PowrProf.DeviceNotifyCallbackRoutine? _callback;

    public uint PowerRegisterSuspendResumeNotification(uint flags, ref PowrProf.DeviceNotifySubscribeParameters recipient, ref IntPtr registrationHandle)
    {
        _callback = recipient.Callback;
        return 0;
    }

    public uint PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle)
    {
        if (_callback is null) return ErrorInvalidHandle;

        _callback = null;
        return 0;
    }
}
