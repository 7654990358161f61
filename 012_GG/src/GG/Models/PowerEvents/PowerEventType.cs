/*
 * Power and display events, listed as pairs of opposite states.
 */
namespace GG.Models.PowerEvents;

public enum PowerEventType
{
    LidClosed,
    LidOpened,
    MonitorOff,
    MonitorOn,
    EnterAwayMode,
    LeaveAwayMode,
    Suspend,
    Resume,
}
