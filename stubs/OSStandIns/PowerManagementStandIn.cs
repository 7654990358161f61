// Stand-in for the Windows power notification calls (IWindowsPowerManagement) on systems without
// them: registrations are kept, and RaiseSuspendResume calls the registered suspend/resume callbacks
// as the system would (for example with PBT_APMSUSPEND, 0x04).
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using GG.Interop.Services.PowerEvents;
using GG.Interop.Services.WindowsAPI;

namespace OSStandIns;

public class PowerManagementStandIn : IWindowsPowerManagement
{
    private readonly ConcurrentDictionary<nint, (nint Recipient, Guid Setting)> _settingRegistrations = new();
    private readonly ConcurrentDictionary<nint, (Powerprof.DEVICE_NOTIFY_CALLBACK_ROUTINE Callback, nint Context)> _suspendResumeRegistrations = new();
    private long _lastHandle = 0x3000;

    public nint RegisterPowerSettingNotification(nint hRecipient, ref Guid PowerSettingGuid, int Flags)
    {
        var handle = (nint)Interlocked.Increment(ref _lastHandle);
        _settingRegistrations[handle] = (hRecipient, PowerSettingGuid);
        return handle;
    }

    public bool UnregisterPowerSettingNotification(nint Handle) => _settingRegistrations.TryRemove(Handle, out _);

    public uint PowerRegisterSuspendResumeNotification(uint Flags, Powerprof.DEVICE_NOTIFY_CALLBACK_ROUTINE callbackRoutine, nint context, out nint RegistrationHandle)
    {
        RegistrationHandle = (nint)Interlocked.Increment(ref _lastHandle);
        _suspendResumeRegistrations[RegistrationHandle] = (callbackRoutine, context);
        return 0;
    }

    /// <summary>Returns ERROR_INVALID_HANDLE (6) for a handle that is not registered.</summary>
    public uint PowerUnregisterSuspendResumeNotification(nint RegistrationHandle) =>
        _suspendResumeRegistrations.TryRemove(RegistrationHandle, out _) ? 0u : 6u;

    public Powerprof.PowerBroadcastSetting PtrToPowerBroadcastSetting(nint lParam) =>
        Marshal.PtrToStructure<Powerprof.PowerBroadcastSetting>(lParam);

    public void RaiseSuspendResume(uint eventType)
    {
        foreach (var (callback, context) in _suspendResumeRegistrations.Values)
        {
            callback(context, eventType, 0);
        }
    }
}
