/*
 * Lists the shortcut commands for volume, mute and switching devices.
 */
namespace QuaraTix.Models.KeyboardShortcuts {
    public enum Type {
        VolumeUp,
        VolumeDown,
        Mute,
        NextDevice,
        PreviousDevice,
        MuteOn,
        MuteOff,
    }
}
