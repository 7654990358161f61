/*
 * Maps a DeviceRole to the matching redirection identifier or virtual audio device through two
 * switch-expression extension methods, so callers can write role.ToRedirectionId() or
 * role.ToVirtualAudioDevice(). Both cover the same five roles. Any other value, such as an
 * undefined integer cast to DeviceRole, throws ArgumentOutOfRangeException.
 */
using System;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.AudioSettings;

public static class DeviceRoleExtensions
{
    /// <summary>
    /// Converts a DeviceRole enum value to its corresponding RedirectionId.
    /// </summary>
    /// <param name="role">The DeviceRole to convert</param>
    /// <returns>The corresponding RedirectionId for the specified DeviceRole</returns>
    public static RedirectionId ToRedirectionId(this DeviceRole role) => role switch
    {
        DeviceRole.ChatCapture => RedirectionId.Mic,
        DeviceRole.ChatRender => RedirectionId.Chat,
        DeviceRole.Game => RedirectionId.Game,
        DeviceRole.Media => RedirectionId.Media,
        DeviceRole.Aux => RedirectionId.Aux,
        _ => throw new ArgumentOutOfRangeException(nameof(role))
    };

    /// <summary>
    /// Mirrors ToRedirectionId case for case, so a new DeviceRole needs a branch in both methods or
    /// that role throws at runtime here.
    /// </summary>
    public static VirtualAudioDevice ToVirtualAudioDevice(this DeviceRole role) => role switch
    {
        DeviceRole.ChatCapture => VirtualAudioDevice.ChatCapture,
        DeviceRole.ChatRender => VirtualAudioDevice.ChatRender,
        DeviceRole.Game => VirtualAudioDevice.Game,
        DeviceRole.Media => VirtualAudioDevice.Media,
        DeviceRole.Aux => VirtualAudioDevice.Aux,
        _ => throw new ArgumentOutOfRangeException(nameof(role))
    };

}
