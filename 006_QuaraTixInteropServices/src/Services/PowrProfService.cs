/*
 * Forwards suspend/resume notification registration and unregistration straight to the PowrProf
 * wrappers, returning their status codes unchanged.
 */
using System;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.WindowsAPI;

namespace QuaraTix.Interop.Services.Services;

public class PowrProfService : IPowrProfService
{
    public uint PowerRegisterSuspendResumeNotification(uint flags, ref PowrProf.DeviceNotifySubscribeParameters recipient, ref IntPtr registrationHandle)
    {
        return PowrProf.PowerRegisterSuspendResumeNotification(flags, ref recipient, ref registrationHandle);
    }

    /// <summary>
    /// Takes the handle that the register call filled in.
    /// </summary>
    public uint PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle)
    {
        return PowrProf.PowerUnregisterSuspendResumeNotification(registrationHandle);
    }
}
