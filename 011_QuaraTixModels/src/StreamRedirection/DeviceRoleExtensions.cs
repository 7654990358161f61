/*
 * Translates each audio device role to its stream redirection id; ChatCapture becomes Mic and
 * ChatRender becomes Chat.
 */
using System;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.StreamRedirection;

public static class DeviceRoleExtensions
{
    /// <summary>
    /// Any role value outside the five listed, including an undefined cast integer, throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static RedirectionId ToRedirectionId(this DeviceRole role) => role switch
    {
        DeviceRole.ChatCapture => RedirectionId.Mic,
        DeviceRole.ChatRender  => RedirectionId.Chat,
        DeviceRole.Game        => RedirectionId.Game,
        DeviceRole.Media       => RedirectionId.Media,
        DeviceRole.Aux         => RedirectionId.Aux,
        _                      => throw new ArgumentOutOfRangeException(nameof(role))
    };
}
