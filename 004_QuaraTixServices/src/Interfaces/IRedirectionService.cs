using QuaraTix.Models.Modes;
using System;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Stream redirection, with Start and Stop controlling it as a whole.
    /// </summary>
    public interface IRedirectionService
    {
        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets or sets a value indicating whether this instance is mic player enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is mic player enabled; otherwise, <c>false</c>.</value>
        bool IsMicPlayerEnabled { get; set; }

        /// <summary>
        /// Gets the current mode identifier.
        /// </summary>
        /// <value>The mode identifier.</value>
        ModeId ModeId { get; }

        /// <summary>
        /// Occurs when mode is changed.
        /// </summary>
        event EventHandler<ModeChangedEventArgs> ModeChanged;
    }
}
