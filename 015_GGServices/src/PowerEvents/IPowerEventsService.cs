/*
 * Declares power-state notifications as paired events: sleep and wake, monitor off and on, lid
 * closed and opened, and entering and leaving away mode. Each pair has a matching current-state
 * flag, and the interface extends IDisposable so owners can release it.
 */
using System;

namespace GG.Services.PowerEvents
{
    public interface IPowerEventsService : IDisposable
    {
        event EventHandler<PowerEventArgs> SleepEvent;
        event EventHandler<PowerEventArgs> WakeEvent;
        event EventHandler<PowerEventArgs> MonitorOffEvent;
        event EventHandler<PowerEventArgs> MonitorOnEvent;
        event EventHandler<PowerEventArgs> LidClosedEvent;
        event EventHandler<PowerEventArgs> LidOpenedEvent;
        event EventHandler<PowerEventArgs> EnterAwayModeEvent;
        event EventHandler<PowerEventArgs> LeaveAwayModeEvent;

        /// <summary>
        /// These flags let a subscriber read the current state without waiting for the next event.
        /// </summary>
        bool IsLidOpen { get; }
        bool IsMonitorOn { get; }
        bool IsAway { get; }
    }
}
