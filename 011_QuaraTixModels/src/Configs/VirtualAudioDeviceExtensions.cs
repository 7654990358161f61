/*
 * Maps each named VirtualAudioDevice to a fixed repository id string and throws
 * ArgumentOutOfRangeException for any other value.
 */
using System;

namespace QuaraTix.Models.Configs;

public static class VirtualAudioDeviceExtensions
{
    /// <summary>
    /// Each id equals the member's name; a new enum member needs an arm here, or it throws.
    /// </summary>
    public static string ToRepositoryId(this VirtualAudioDevice vad) => vad switch
    {
        VirtualAudioDevice.Game => "Game",
        VirtualAudioDevice.ChatRender => "ChatRender",
        VirtualAudioDevice.ChatCapture => "ChatCapture",
        VirtualAudioDevice.Media => "Media",
        VirtualAudioDevice.Aux => "Aux",
        _ => throw new ArgumentOutOfRangeException(nameof(vad))
    };
}
