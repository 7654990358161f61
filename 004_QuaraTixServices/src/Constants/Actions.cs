namespace QuaraTix.Services.Constants;

/// <summary>
/// Names of the sub-app actions sent to the engine, as they are sent over the wire.
/// </summary>
public static class Actions
{
    public const string GameDeviceSwitchCycling = "GAME_DEVICE_SWITCH_CYCLING";
    public const string ChatDeviceSwitchCycling = "CHAT_DEVICE_SWITCH_CYCLING";
    public const string MediaDeviceSwitchCycling = "MEDIA_DEVICE_SWITCH_CYCLING";
    public const string AuxDeviceSwitchCycling = "AUX_DEVICE_SWITCH_CYCLING";
    public const string MicDeviceSwitchCycling = "MIC_DEVICE_SWITCH_CYCLING";
}
