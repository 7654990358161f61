/*
 * Turns operating-system suspend and resume notifications into .NET events. The constructor
 * registers DeviceNotifyCallback through the injected power-profile service and keeps the returned
 * registration handle. The callback maps each notification type to SuspendEvent or ResumeEvent.
 * Dispose unregisters with the stored handle.
 */
namespace QuaraTix.Services.PowerMonitoring;

using System;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.WindowsAPI;

public class PowerMonitoringService : IPowerMonitoringService, IDisposable
{
    #region Fields
    private const int PbtApmResumeAutomatic = 18;
    private const int PbtApmResumeSuspend = 7;
    private const int PbtApmSuspend = 4;
    private const int DeviceNotifyCb = 2;

    /// <summary>
    /// Kept in a field so the delegate handed to the registration stays reachable for as long as
    /// this object does.
    /// </summary>
    private readonly PowrProf.DeviceNotifyCallbackRoutine _callbackRoutine;
    private readonly IPowrProfService _powrProfService;

    private bool _disposed;
    /// <summary>
    /// Filled through the ref argument of the registration call; zero means there is nothing to
    /// unregister.
    /// </summary>
    private nint _registrationHandle;
    #endregion

    #region Events
    public event EventHandler ResumeEvent;

    public event EventHandler SuspendEvent;
    #endregion

    #region Constructors
    public PowerMonitoringService(IPowrProfService powrProfService)
    {
        _powrProfService = powrProfService ?? throw new ArgumentNullException(nameof(powrProfService));
        _callbackRoutine = DeviceNotifyCallback;
        _registrationHandle = 0;

        var parameters = new PowrProf.DeviceNotifySubscribeParameters
        {
            Callback = _callbackRoutine
        };

        // Registration happens in the constructor, so a notification can arrive before any handler
        // is attached; the null-conditional invokes then raise nothing.
        _powrProfService.PowerRegisterSuspendResumeNotification(DeviceNotifyCb, ref parameters, ref _registrationHandle);
    }
    #endregion

    #region Methods
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
            return;

        // The handle is reset to zero after unregistering, so a later call does nothing.
        if (disposing && _registrationHandle != 0)
        {
            _powrProfService.PowerUnregisterSuspendResumeNotification(_registrationHandle);
            _registrationHandle = 0;
        }

        _disposed = true;
    }

    private int DeviceNotifyCallback(nint context, int type, nint setting)
    {
        switch (type)
        {
            // A resume-from-suspend notification raises nothing; the automatic resume notification
            // that follows every resume raises ResumeEvent.
            case PbtApmResumeSuspend:
                break;
            case PbtApmSuspend:
                SuspendEvent?.Invoke(this, EventArgs.Empty);
                break;
            case PbtApmResumeAutomatic:
                ResumeEvent?.Invoke(this, EventArgs.Empty);
                break;
        }

        // Every notification type, handled or not, gets zero back.
        return 0;
    }
    #endregion
}
