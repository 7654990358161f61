/*
 * One routed redirection: an input device, a main output and an aux output, each output with its
 * own gain and mute, plus an enabled flag and a keep-alive device. Running and effect-processing
 * state are read-only, and RedirectionFailed reports routing errors.
 */
using System;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Services.Redirections.RedirectionEngines;

public interface IRedirection
{
    RedirectionId Id { get; }
    string? InputDeviceId { get; set; }
    string? OutputDeviceId { get; set; }
    float OutputLinearGain { get; set; }
    bool IsOutputMuted { get; set; }
    string? AuxOutputDeviceId { get; set; }
    float AuxOutputLinearGain { get; set; }
    bool IsAuxOutputMuted { get; set; }
    bool IsEnabled { get; set; }
    string? KeepAliveDeviceId { get; set; }
    bool IsRunning { get; }
    bool IsEffectProcessingEnabled { get; }
    event EventHandler<RoutingErrorEventArgs> RedirectionFailed;
}
