/*
 * Manages classic redirections by RedirectionId: reading and setting device ids, enabling them,
 * and checking whether they are running. SetDeviceId may return null.
 * SetRenderRedirectionsDeviceId applies one device across the render redirections and returns
 * them. DeviceChanged and RedirectionFailed report device changes and failures.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.Events.RedirectionError;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Services.Redirections;

public interface IClassicRedirectionService
{
    IEnumerable<ClassicRedirection> ClassicRedirections { get; }
    IEnumerable<RedirectionId> RedirectionIds { get; }
    string GetDeviceId(RedirectionId redirectionId);
    ClassicRedirection? SetDeviceId(RedirectionId redirectionId, string? deviceId);
    bool IsEnabled(RedirectionId redirectionId);
    void SetEnabled(RedirectionId redirectionId, bool isEnabled);
    bool IsRunning(RedirectionId redirectionId);
    IEnumerable<ClassicRedirection> SetRenderRedirectionsDeviceId(string deviceId);

    event EventHandler<ClassicRedirectionDeviceChangedEventArgs> DeviceChanged;
    event EventHandler<RedirectionErrorEventArgs> RedirectionFailed;
}
