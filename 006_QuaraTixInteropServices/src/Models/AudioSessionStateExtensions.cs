/*
 * Translates NAudio's audio session state into the app's routing model enum, so callers above the
 * interop layer can work with the model type instead.
 */
using System;
using System.Globalization;
using AudioSessionState = NAudio.CoreAudioApi.Interfaces.AudioSessionState;
using AudioSessionStateModels = QuaraTix.Models.DeviceRouting.AudioSessionState;

namespace QuaraTix.Interop.Services.Models;

public static class AudioSessionStateExtensions
{
    public static AudioSessionStateModels ToModel(this AudioSessionState audioSessionState) =>
        audioSessionState switch
        {
            AudioSessionState.AudioSessionStateInactive => AudioSessionStateModels.Inactive,
            AudioSessionState.AudioSessionStateActive => AudioSessionStateModels.Active,
            AudioSessionState.AudioSessionStateExpired => AudioSessionStateModels.Expired,
            _ => throw new ArgumentException(
                string.Format(CultureInfo.InvariantCulture, $"Unknown audio session state {audioSessionState}")
            ),
        };
}
