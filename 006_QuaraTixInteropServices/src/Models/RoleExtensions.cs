/*
 * Maps the app's default-role enum to and from NAudio's Role, handling only the multimedia and
 * communications members on the model side.
 */
using System;
using Role = NAudio.CoreAudioApi.Role;
using StreamRole = QuaraTix.Models.AudioSettings.DeviceDefaultRoles;

namespace QuaraTix.Interop.Services.Models;

public static class RoleExtensions
{
    public static Role ToRole(this StreamRole role) =>
        role switch
        {
            StreamRole.Multimedia => Role.Multimedia,
            StreamRole.Communications => Role.Communications,
            _ => throw new ArgumentException($"unknown {nameof(role)} with value {role}"),
        };

    public static StreamRole ToDeviceDefaultRoles(this Role role) =>
        role switch
        {
            Role.Console or Role.Multimedia => StreamRole.Multimedia,
            Role.Communications => StreamRole.Communications,
            _ => throw new ArgumentException($"unknown {nameof(role)} with value {role}"),
        };
}
