using QuaraTix.Models.Modes;

namespace QuaraTix.Services.Interfaces;

/// <summary>
///     Mode changed event arg
/// </summary>
public class ModeChangedEventArgs : EventArgs
{
    /// <summary>
    ///     Create instance of <see cref="ModeChangedEventArgs" />
    /// </summary>
    /// <param name="modeId">new mode id</param>
    public ModeChangedEventArgs(ModeId modeId)
    {
        ModeId = modeId;
    }

    /// <summary>
    ///     Mode id
    /// </summary>
    public ModeId ModeId { get; }
}
