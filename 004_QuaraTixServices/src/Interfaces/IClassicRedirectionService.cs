using QuaraTix.Models.Events.RedirectionError;
using QuaraTix.Models.StreamRedirection;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces;

/// <summary>
/// Routes each redirection to a device. Device changes and failures are reported through the
/// events.
/// </summary>
public interface IClassicRedirectionService
{
    /// <summary>
    /// Gets the stream redirections.
    /// </summary>
    IEnumerable<ClassicRedirection> ClassicRedirections { get; }

    /// <summary>
    /// Gets a list of redirection ids associated to the data flow corresponding to the redirection service.
    /// </summary>
    IEnumerable<RedirectionId> RedirectionIds { get; }

    /// <summary>
    /// Gets the device identifier.
    /// </summary>
    /// <param name="redirectionId">The redirection installation.</param>
    string GetDeviceId(RedirectionId redirectionId);

    /// <summary>
    /// Sets the device identifier.
    /// </summary>
    /// <param name="redirectionId">The redirection installation.</param>
    /// <param name="deviceId">The device identifier.</param>
    ClassicRedirection SetDeviceId(RedirectionId redirectionId, string deviceId);

    /// <summary>
    /// Indicates if the specified redirection is enabled.
    /// </summary>
    /// <param name="redirectionId">The redirection installation.</param>
    bool IsEnabled(RedirectionId redirectionId);

    /// <summary>
    /// Indicates if the specified redirection is running.
    /// </summary>
    /// <param name="redirectionId">The redirection installation.</param>
    bool IsRunning(RedirectionId redirectionId);

    /// <summary>
    /// Sets whether or not the specified redirection is enabled.
    /// </summary>
    /// <param name="redirectionId">The redirection installation.</param>
    /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
    void SetEnabled(RedirectionId redirectionId, bool isEnabled);

    /// <summary>
    /// Sets the device identifier of all redirections for the Render dataflow.
    /// </summary>
    /// <param name="deviceId">The device identifier.</param>
    IEnumerable<ClassicRedirection> SetRenderRedirectionsDeviceId(string deviceId);

    /// <summary>
    /// Occurs when the device id of a redirection has changed.
    /// </summary>
    event EventHandler<ClassicRedirectionDeviceChangedEventArgs> DeviceChanged;

    /// <summary>
    /// Occurs when a redirection failed to apply a specific stream.
    /// </summary>
    event EventHandler<RedirectionErrorEventArgs> RedirectionFailed;
}
