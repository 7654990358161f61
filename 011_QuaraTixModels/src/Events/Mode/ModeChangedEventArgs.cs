/*
 * Event arguments carrying the ModeId of a mode change, fixed at construction.
 */
using QuaraTix.Models.Modes;

namespace QuaraTix.Models.Events.Mode;

public class ModeChangedEventArgs(ModeId modeId) : EventArgs
{
    public ModeId ModeId { get; } = modeId;
}
