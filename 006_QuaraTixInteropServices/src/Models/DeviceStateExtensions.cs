/*
 * Converts device state filters between the app's State enum and NAudio's DeviceState flags,
 * mostly by numeric cast, with one combined case spelled out.
 */
using System;
using System.Globalization;
using DeviceState = NAudio.CoreAudioApi.DeviceState;
using State = QuaraTix.Models.AudioSettings.State;

namespace QuaraTix.Interop.Services.Models;

public static class DeviceStateExtensions
{
    public static DeviceState ToDeviceState(this State state) =>
        state switch
        {
            State.Active or State.Disabled or State.Notpresent or State.Unplugged or State.All => (DeviceState)state,
            State.ActiveOrDisabled => DeviceState.Active | DeviceState.Disabled,
            _ => throw new InvalidOperationException(
                string.Format(CultureInfo.InvariantCulture, $"Unknown device state {state}")
            ),
        };

    public static State ToState(this DeviceState state) =>
        state switch
        {
            DeviceState.Active or DeviceState.Disabled or DeviceState.NotPresent or DeviceState.Unplugged or DeviceState.All => (State)state,
            DeviceState.Active | DeviceState.Disabled => (State)state,
            _ => throw new ArgumentException($"unknown {nameof(state)} with value {state}"),
        };
}
