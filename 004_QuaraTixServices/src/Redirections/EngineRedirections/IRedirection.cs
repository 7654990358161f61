using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.StreamRedirection;
using System;

namespace QuaraTix.Services.Redirections.EngineRedirections
{
    /// <summary>
    /// Represents a redirection service that allows you to manage audio redirections.
    /// </summary>
    public interface IRedirection
    {
        /// <summary>
        /// Gets the ID of the redirection.
        /// </summary>
        RedirectionId Id { get; }

        /// <summary>
        /// Gets or sets the input device ID.
        /// </summary>
        string InputDeviceId { get; set; }

        /// <summary>
        /// Gets or sets the output device ID.
        /// </summary>
        string OutputDeviceId { get; set; }

        /// <summary>
        /// Gets or sets the linear gain of the output.
        /// </summary>
        float OutputLinearGain { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the output is muted.
        /// </summary>
        bool IsOutputMuted { get; set; }

        /// <summary>
        /// Gets or sets the Auxilary output device ID.
        /// </summary>
        string AuxOutputDeviceId { get; set; }

        /// <summary>
        /// Gets or sets the linear gain of the Auxilary output.
        /// </summary>
        float AuxOutputLinearGain { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Auxilary output is muted.
        /// </summary>
        bool IsAuxOutputMuted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the redirection service is enabled.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the keep alive device ID.
        /// </summary>
        string KeepAliveDeviceId { get; set; }

        /// <summary>
        /// Gets a value indicating whether the redirection service is running.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Gets a value indicating whether effect processing is enabled.
        /// </summary>
        bool IsEffectProcessingEnabled { get; }

        /// <summary>
        /// Occurs when a redirection fails.
        /// </summary>
        event EventHandler<RoutingErrorEventArgs> RedirectionFailed;
    }
}
