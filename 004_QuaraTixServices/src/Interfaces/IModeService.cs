using QuaraTix.Models.Configs;
using QuaraTix.Models.Modes;
using System;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Current mode, and setting it raises ModeChanged.
    /// </summary>
    public interface IModeService
    {
        /// <summary>
        /// Gets the current mode-id.
        /// </summary>
        /// <value>The mode identifier.</value>
        ModeId ModeId { get; set; }

        /// <summary>
        /// Occurs when mode is changed.
        /// </summary>
        event EventHandler<ModeChangedEventArgs> ModeChanged;
    }
}
