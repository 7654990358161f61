/*
 * Turns Windows suspend and resume notifications into .NET SuspendEvent and ResumeEvent events.
 * The constructor registers DeviceNotifyCallback through the PowrProf wrapper, which writes a
 * registration handle into a field. The operating system then calls the callback on each power
 * transition. Dispose unregisters with that handle and clears it, and a second Dispose does
 * nothing.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.WindowsAPI.PowrProf;
using QuaraTix.Services.Interfaces;
using System;

namespace QuaraTix.Services.Services;

public class PowerMonitoringService : IPowerMonitoringService, IDisposable
{
    // ReSharper disable InconsistentNaming
    // ReSharper disable IdentifierTypo
    // ReSharper disable UnusedMember.Global
    private const int PbtApmResumeAutomatic = 18;
    private const int PbtApmResumeSuspend = 7;
    private const int PbtApmSuspend = 4;
    /// <summary>
    /// Recipient-type flag telling the registration call that the parameters carry a callback
    /// delegate rather than a window handle.
    /// </summary>
    private const int DeviceNotifyCb = 2;

    /// <summary>
    /// Kept in a field so the delegate stays reachable for as long as native code may call it. If
    /// only the local parameters struct referenced it, it could be collected after the constructor
    /// returns.
    /// </summary>
    private readonly DeviceNotifyCallbackRoutine _callbackRoutine;
    private readonly IPowrProfService _powrProfService;
    private bool _disposed;
    /// <summary>
    /// Written by the registration call through ref. If it stays zero, Dispose skips unregistering.
    /// </summary>
    private IntPtr _registrationHandle;

    public PowerMonitoringService(IPowrProfService powrProfService)
    {
        _powrProfService = powrProfService ?? throw new ArgumentNullException(nameof(powrProfService));

        _callbackRoutine = DeviceNotifyCallback;
        _registrationHandle = IntPtr.Zero;

        var parameters = new DeviceNotifySubscribeParameters
        {
            Callback = _callbackRoutine
        };

        _powrProfService.PowerRegisterSuspendResumeNotification(DeviceNotifyCb, ref parameters, ref _registrationHandle);
    }

    public event EventHandler ResumeEvent;

    public event EventHandler SuspendEvent;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        // Unregistering happens only on the explicit Dispose path. A call with disposing false
        // only marks the object disposed.
        if (disposing && _registrationHandle != IntPtr.Zero)
        {
            _powrProfService.PowerUnregisterSuspendResumeNotification(_registrationHandle);
            _registrationHandle = IntPtr.Zero;
        }

        _disposed = true;
    }

    private int DeviceNotifyCallback(IntPtr context, int type, IntPtr setting)
    {
        switch (type)
        {
            // The suspend code raises SuspendEvent; the resume code 18 alone raises ResumeEvent, as it follows every resume.
            case PbtApmResumeSuspend:
                break;
            case PbtApmSuspend:
                SuspendEvent?.Invoke(this, EventArgs.Empty);
                break;
            case PbtApmResumeAutomatic:
                ResumeEvent?.Invoke(this, EventArgs.Empty);
                break;
        }

        // Returns 0 for every notification type, including those not matched above.
        return 0;
    }
}
