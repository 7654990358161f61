/*
 * Declares resume and suspend events that carry plain EventArgs with no added payload.
 */
using System;

namespace QuaraTix.Services.Interfaces
{
    public interface IPowerMonitoringService
    {
        event EventHandler ResumeEvent;
        event EventHandler SuspendEvent;
    }
}
