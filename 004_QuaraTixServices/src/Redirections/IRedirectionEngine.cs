using System;
using System.Collections.Generic;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.StreamRedirection;

namespace QuaraTix.Services.Redirections
{
    /// <summary>
    /// Provides functionality for managing audio redirections.
    /// </summary>
    public interface IRedirectionEngine
    {
        /// <summary>
        /// Gets the collection of redirection IDs.
        /// </summary>
        IEnumerable<RedirectionId> RedirectionIds {get;}

        /// <summary>
        /// Gets the device ID of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <returns>The device ID.</returns>
        string GetInputDeviceId(RedirectionId redirectionId);

        /// <summary>
        /// Sets the device ID of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <param name="deviceId">The new device ID.</param>
        void SetInputDeviceId(RedirectionId redirectionId, string deviceId);

        /// <summary>
        /// Gets the device ID of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <returns>The device ID.</returns>
        string GetOutputDeviceId(RedirectionId redirectionId);

        /// <summary>
        /// Sets the device ID of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <param name="deviceId">The new device ID.</param>
        void SetOutputDeviceId(RedirectionId redirectionId, string deviceId);

        /// <summary>
        /// Gets the volume percentage of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <returns>The volume percentage.</returns>
        float GetOutputLinearGain(RedirectionId redirectionId);

        /// <summary>
        /// Sets the volume percentage of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <param name="linearGain">The new volume.</param>
        void SetOutputLinearGain(RedirectionId redirectionId, float linearGain);

        /// <summary>
        /// Gets whether the specified redirection is muted.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <returns>Whether the redirection is muted.</returns>
        bool IsOutputMuted(RedirectionId redirectionId);

        /// <summary>
        /// Sets whether the specified redirection is muted.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <param name="isMuted">Whether the redirection is muted.</param>
        void SetOutputMute(RedirectionId redirectionId, bool isMuted);

        /// <summary>
        /// Gets the Auxilary device ID of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <returns>The device ID.</returns>
        string GetAuxOutputDeviceId(RedirectionId redirectionId);

        /// <summary>
        /// Sets the Auxilary device ID of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <param name="deviceId">The new device ID.</param>
        void SetAuxOutputDeviceId(RedirectionId redirectionId, string deviceId);

        /// <summary>
        /// Gets the volume percentage of the aux of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <returns>The volume percentage.</returns>
        float GetAuxOutputLinearGain(RedirectionId redirectionId);

        /// <summary>
        /// Sets the volume percentage of the aux of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <param name="linearGain">The new volume.</param>
        void SetAuxOutputLinearGain(RedirectionId redirectionId, float linearGain);

        /// <summary>
        /// Gets whether the specified redirection is muted.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <returns>Whether the redirection is muted.</returns>
        bool IsAuxOutputMuted(RedirectionId redirectionId);

        /// <summary>
        /// Sets whether the specified redirection is muted.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <param name="isMuted">Whether the redirection is muted.</param>
        void SetAuxOutputMute(RedirectionId redirectionId, bool isMuted);

        /// <summary>
        /// Gets whether the specified redirection is enabled.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <returns>Whether the redirection is enabled.</returns>
        bool IsEnabled(RedirectionId redirectionId);

        /// <summary>
        /// Sets whether the specified redirection is enabled.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <param name="isEnabled">Whether the redirection is enabled.</param>
        void SetEnabled(RedirectionId redirectionId, bool isEnabled);

        /// <summary>
        /// Gets the keep alive device ID of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <returns>The keep alive device ID.</returns>
        string GetKeepAliveDeviceId(RedirectionId redirectionId);

        /// <summary>
        /// Sets the keep alive device ID of the specified redirection.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <param name="deviceId">The new keep alive device ID.</param>
        void SetKeepAliveDeviceId(RedirectionId redirectionId, string deviceId);

        /// <summary>
        /// Gets whether the specified redirection is running.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <returns>Whether the redirection is running.</returns>
        bool IsRunning(RedirectionId redirectionId);

        /// <summary>
        /// Gets whether the specified redirection's effect processing is enabled.
        /// </summary>
        /// <param name="redirectionId">The ID of the redirection.</param>
        /// <returns>Whether the specified redirection's effect processing is enabled.</returns>
        bool IsEffectProcessingEnabled(RedirectionId redirectionId);

        /// <summary>
        /// Occurs when a redirection has failed.
        /// </summary>
        event EventHandler<RoutingErrorEventArgs> RedirectionFailed;
    }
}
