/*
 * Addresses the same route settings as a single redirection, but selects each one by
 * RedirectionId, so one engine covers every id it lists in RedirectionIds. The settings are the
 * input, output and aux output device ids, linear gain and mute for both outputs, enabled state,
 * the keep-alive device, and running and effect-processing state. RedirectionFailed reports
 * routing errors for any listed id.
 */
using System.Collections.Generic;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.Redirection;
using System;

namespace QuaraTix.Services.Redirections.RedirectionEngines;

public interface IRedirectionEngine
{
    IEnumerable<RedirectionId> RedirectionIds { get; }
    string GetInputDeviceId(RedirectionId redirectionId);
    /// <summary>
    /// The input, output and keep-alive setters accept a null id, while SetAuxOutputDeviceId does
    /// not, so only those three can be given null through this contract.
    /// </summary>
    void SetInputDeviceId(RedirectionId redirectionId, string? deviceId);
    string GetOutputDeviceId(RedirectionId redirectionId);
    void SetOutputDeviceId(RedirectionId redirectionId, string? deviceId);
    /// <summary>
    /// Main and aux gains are separate floats per id, so changing one leaves the other as it was.
    /// </summary>
    float GetOutputLinearGain(RedirectionId redirectionId);
    void SetOutputLinearGain(RedirectionId redirectionId, float linearGain);
    bool IsOutputMuted(RedirectionId redirectionId);
    void SetOutputMute(RedirectionId redirectionId, bool isMuted);
    string GetAuxOutputDeviceId(RedirectionId redirectionId);
    void SetAuxOutputDeviceId(RedirectionId redirectionId, string deviceId);
    float GetAuxOutputLinearGain(RedirectionId redirectionId);
    void SetAuxOutputLinearGain(RedirectionId redirectionId, float linearGain);
    bool IsAuxOutputMuted(RedirectionId redirectionId);
    void SetAuxOutputMute(RedirectionId redirectionId, bool isMuted);
    bool IsEnabled(RedirectionId redirectionId);
    void SetEnabled(RedirectionId redirectionId, bool isEnabled);
    string GetKeepAliveDeviceId(RedirectionId redirectionId);
    void SetKeepAliveDeviceId(RedirectionId redirectionId, string? deviceId);
    bool IsRunning(RedirectionId redirectionId);
    bool IsEffectProcessingEnabled(RedirectionId redirectionId);
    event EventHandler<RoutingErrorEventArgs> RedirectionFailed;
}
