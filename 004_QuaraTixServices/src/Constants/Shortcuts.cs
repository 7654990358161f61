using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.KeyboardShortcuts;
using Type = QuaraTix.Models.KeyboardShortcuts.Type;

namespace QuaraTix.Services.Constants;

/// <summary>
/// Maps keyboard shortcut ids to a volume action, the role it acts on and the kind of change.
/// </summary>
public static class Shortcuts
{
    /// <summary>
    /// Ids 4 to 21 change the main volume of each role, 22 to 57 change monitoring then streaming
    /// volume in groups of six, and 59 to 68 set mute on or off directly. Ids below 4 and 58 are
    /// not in the table, so IsSonarShortcut returns false for them. Every role except Master has
    /// one entry for each of Mute, Down and Up on its main, monitoring and streaming volume. Master
    /// has no MuteOn or MuteOff entry. Within a group of three the order is always Mute, Down, Up,
    /// so for id 16 the role is Game and the type Mute, and id 18 gives Game with Up. The role here
    /// is the one the action is applied to, while the action name carries which volume, so
    /// GetShortcutRole for 22 and for 4 both give Master. An id must not appear twice, because the
    /// collection initializer calls Add and a repeated key throws when the class first loads.
    /// </summary>
    private static readonly Dictionary<int, ShortcutEvent> _sonarShortcuts = new()
    {
        //Master volume
        {4, new ShortcutEvent(EventAction.ChangeVolumeMute, DeviceRole.Master, Type.Mute)},
        {5, new ShortcutEvent(EventAction.ChangeVolumeDown, DeviceRole.Master, Type.Down)},
        {6, new ShortcutEvent(EventAction.ChangeVolumeUp, DeviceRole.Master, Type.Up)},

        //ChatCapture volume
        {7, new ShortcutEvent(EventAction.CaptureChangeVolumeMute, DeviceRole.ChatCapture, Type.Mute)},
        {8, new ShortcutEvent(EventAction.CaptureChangeVolumeDown, DeviceRole.ChatCapture, Type.Down)},
        {9, new ShortcutEvent(EventAction.CaptureChangeVolumeUp, DeviceRole.ChatCapture, Type.Up)},

        //ChatRender volume
        {10, new ShortcutEvent(EventAction.ChatRenderChangeVolumeMute, DeviceRole.Chat, Type.Mute)},
        {11, new ShortcutEvent(EventAction.ChatRenderChangeVolumeDown, DeviceRole.Chat, Type.Down)},
        {12, new ShortcutEvent(EventAction.ChatRenderChangeVolumeUp, DeviceRole.Chat, Type.Up)},

        //Media volume
        {13, new ShortcutEvent(EventAction.MediaChangeVolumeMute, DeviceRole.Media, Type.Mute)},
        {14, new ShortcutEvent(EventAction.MediaChangeVolumeDown, DeviceRole.Media, Type.Down)},
        {15, new ShortcutEvent(EventAction.MediaChangeVolumeUp, DeviceRole.Media, Type.Up)},

        //Game volume
        {16, new ShortcutEvent(EventAction.GameChangeVolumeMute, DeviceRole.Game, Type.Mute)},
        {17, new ShortcutEvent(EventAction.GameChangeVolumeDown, DeviceRole.Game, Type.Down)},
        {18, new ShortcutEvent(EventAction.GameChangeVolumeUp, DeviceRole.Game, Type.Up)},

        //AUX volume
        {19, new ShortcutEvent(EventAction.AuxChangeVolumeMute, DeviceRole.Aux, Type.Mute)},
        {20, new ShortcutEvent(EventAction.AuxChangeVolumeDown, DeviceRole.Aux, Type.Down)},
        {21, new ShortcutEvent(EventAction.AuxChangeVolumeUp, DeviceRole.Aux, Type.Up)},

        //Master
        {22, new ShortcutEvent(EventAction.ChangeMonitoringVolumeMute, DeviceRole.Master, Type.Mute)},
        {23, new ShortcutEvent(EventAction.ChangeMonitoringVolumeDown, DeviceRole.Master, Type.Down)},
        {24, new ShortcutEvent(EventAction.ChangeMonitoringVolumeUp, DeviceRole.Master, Type.Up)},
        {25, new ShortcutEvent(EventAction.ChangeStreamingVolumeMute, DeviceRole.Master, Type.Mute)},
        {26, new ShortcutEvent(EventAction.ChangeStreamingVolumeDown, DeviceRole.Master, Type.Down)},
        {27, new ShortcutEvent(EventAction.ChangeStreamingVolumeUp, DeviceRole.Master, Type.Up)},

        //ChatCapture
        {28, new ShortcutEvent(EventAction.CaptureChangeMonitoringVolumeMute, DeviceRole.ChatCapture, Type.Mute)},
        {29, new ShortcutEvent(EventAction.CaptureChangeMonitoringVolumeDown, DeviceRole.ChatCapture, Type.Down)},
        {30, new ShortcutEvent(EventAction.CaptureChangeMonitoringVolumeUp, DeviceRole.ChatCapture, Type.Up)},
        {31, new ShortcutEvent(EventAction.CaptureChangeStreamingVolumeMute, DeviceRole.ChatCapture, Type.Mute)},
        {32, new ShortcutEvent(EventAction.CaptureChangeStreamingVolumeDown, DeviceRole.ChatCapture, Type.Down)},
        {33, new ShortcutEvent(EventAction.CaptureChangeStreamingVolumeUp, DeviceRole.ChatCapture, Type.Up)},

        //ChatRender
        {34, new ShortcutEvent(EventAction.ChatRenderChangeMonitoringVolumeMute, DeviceRole.Chat, Type.Mute)},
        {35, new ShortcutEvent(EventAction.ChatRenderChangeMonitoringVolumeDown, DeviceRole.Chat, Type.Down)},
        {36, new ShortcutEvent(EventAction.ChatRenderChangeMonitoringVolumeUp, DeviceRole.Chat, Type.Up)},
        {37, new ShortcutEvent(EventAction.ChatRenderChangeStreamingVolumeMute, DeviceRole.Chat, Type.Mute)},
        {38, new ShortcutEvent(EventAction.ChatRenderChangeStreamingVolumeDown, DeviceRole.Chat, Type.Down)},
        {39, new ShortcutEvent(EventAction.ChatRenderChangeStreamingVolumeUp, DeviceRole.Chat, Type.Up)},

        //Media
        {40, new ShortcutEvent(EventAction.MediaChangeMonitoringVolumeMute, DeviceRole.Media, Type.Mute)},
        {41, new ShortcutEvent(EventAction.MediaChangeMonitoringVolumeDown, DeviceRole.Media, Type.Down)},
        {42, new ShortcutEvent(EventAction.MediaChangeMonitoringVolumeUp, DeviceRole.Media, Type.Up)},
        {43, new ShortcutEvent(EventAction.MediaChangeStreamingVolumeMute, DeviceRole.Media, Type.Mute)},
        {44, new ShortcutEvent(EventAction.MediaChangeStreamingVolumeDown, DeviceRole.Media, Type.Down)},
        {45, new ShortcutEvent(EventAction.MediaChangeStreamingVolumeUp, DeviceRole.Media, Type.Up)},

        //Game
        {46, new ShortcutEvent(EventAction.GameChangeMonitoringVolumeMute, DeviceRole.Game, Type.Mute)},
        {47, new ShortcutEvent(EventAction.GameChangeMonitoringVolumeDown, DeviceRole.Game, Type.Down)},
        {48, new ShortcutEvent(EventAction.GameChangeMonitoringVolumeUp, DeviceRole.Game, Type.Up)},
        {49, new ShortcutEvent(EventAction.GameChangeStreamingVolumeMute, DeviceRole.Game, Type.Mute)},
        {50, new ShortcutEvent(EventAction.GameChangeStreamingVolumeDown, DeviceRole.Game, Type.Down)},
        {51, new ShortcutEvent(EventAction.GameChangeStreamingVolumeUp, DeviceRole.Game, Type.Up)},

        //AUX
        {52, new ShortcutEvent(EventAction.AuxChangeMonitoringVolumeMute, DeviceRole.Aux, Type.Mute)},
        {53, new ShortcutEvent(EventAction.AuxChangeMonitoringVolumeDown, DeviceRole.Aux, Type.Down)},
        {54, new ShortcutEvent(EventAction.AuxChangeMonitoringVolumeUp, DeviceRole.Aux, Type.Up)},
        {55, new ShortcutEvent(EventAction.AuxChangeStreamingVolumeMute, DeviceRole.Aux, Type.Mute)},
        {56, new ShortcutEvent(EventAction.AuxChangeStreamingVolumeDown, DeviceRole.Aux, Type.Down)},
        {57, new ShortcutEvent(EventAction.AuxChangeStreamingVolumeUp, DeviceRole.Aux, Type.Up)},

        //Game
        {59, new ShortcutEvent(EventAction.GameChangeVolumeMuteOn, DeviceRole.Game, Type.MuteOn)},
        {60, new ShortcutEvent(EventAction.GameChangeVolumeMuteOff, DeviceRole.Game, Type.MuteOff)},

        //ChatRender
        {61, new ShortcutEvent(EventAction.ChatRenderChangeVolumeMuteOn, DeviceRole.Chat, Type.MuteOn)},
        {62, new ShortcutEvent(EventAction.ChatRenderChangeVolumeMuteOff, DeviceRole.Chat, Type.MuteOff)},

        //Media
        {63, new ShortcutEvent(EventAction.MediaChangeVolumeMuteOn, DeviceRole.Media, Type.MuteOn)},
        {64, new ShortcutEvent(EventAction.MediaChangeVolumeMuteOff, DeviceRole.Media, Type.MuteOff)},

        //AUX
        {65, new ShortcutEvent(EventAction.AuxChangeVolumeMuteOn, DeviceRole.Aux, Type.MuteOn)},
        {66, new ShortcutEvent(EventAction.AuxChangeVolumeMuteOff, DeviceRole.Aux, Type.MuteOff)},

        //ChatCapture
        {67, new ShortcutEvent(EventAction.CaptureChangeVolumeMuteOn, DeviceRole.ChatCapture, Type.MuteOn)},
        {68, new ShortcutEvent(EventAction.CaptureChangeVolumeMuteOff, DeviceRole.ChatCapture, Type.MuteOff)},
    };

    /// <summary>
    /// Call this first, because the getters below index the dictionary directly.
    /// </summary>
    public static bool IsSonarShortcut(int shortcutId)
    {
        return _sonarShortcuts.ContainsKey(shortcutId);
    }

    /// <summary>
    /// Throws KeyNotFoundException for an id not in the table, such as 58 or 0.
    /// </summary>
    public static EventAction GetShortcutAction(int shortcutId)
    {
        return _sonarShortcuts[shortcutId].Action;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown id; check IsSonarShortcut before calling.
    /// </summary>
    public static DeviceRole GetShortcutRole(int shortcutId)
    {
        return _sonarShortcuts[shortcutId].Role;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown id, the same as the other getters.
    /// </summary>
    public static Type GetShortcutType(int shortcutId)
    {
        return _sonarShortcuts[shortcutId].Type;
    }
}
