using System;

namespace QuaraTix.Services.PowerMonitoring;

/// <summary>
/// Suspend and resume notifications from the system.
/// </summary>
public interface IPowerMonitoringService
{
    /// <summary>
    /// Listen for resume to restore state after sleep.
    /// </summary>
    event EventHandler ResumeEvent;
    event EventHandler SuspendEvent;
}
