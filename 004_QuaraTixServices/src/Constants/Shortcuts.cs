/*
 * Translates numeric shortcut ids into volume commands. A fixed table maps each recognized id to a
 * ShortcutEvent that holds the action, the device role it targets and the kind of change.
 * IsSonarShortcut reports whether an id is in the table. The three getters read the action, role
 * or type from that same entry, but they don't check the id, so the membership test has to come
 * first for any id that may be unknown. The table is built once on first use and is never modified
 * afterward.
 */
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.KeyboardShortcuts;
using Type = QuaraTix.Models.KeyboardShortcuts.Type;

namespace QuaraTix.Services.Constants;

/// <summary>
/// Every member is static and reads one private table, so there is no instance state and no lookup
/// changes the table.
/// </summary>
public static class Shortcuts
{
    /// <summary>
    /// Ids 4–21 come in runs of three, ordered mute, down, up: master, chat capture, chat render,
    /// media, game, then aux. Ids 22–57 give each of those targets a monitor run followed by a
    /// stream run. Ids 59–68 set mute on and off explicitly, two per role, for game, chat render,
    /// media, aux and chat capture, with no master pair. Master entries carry DeviceRole.None. Ids
    /// below 4, id 58 and ids above 68 have no entry. Example: id 35 gives ChatMonitorVolumeDown
    /// with ChatRender and VolumeDown.
    /// </summary>
    private static readonly Dictionary<int, ShortcutEvent> _sonarShortcuts = new()
    {
        //Master volume
        {4, new ShortcutEvent(EventAction.MasterVolumeMute, DeviceRole.None, Type.Mute)},
        {5, new ShortcutEvent(EventAction.MasterVolumeDown, DeviceRole.None, Type.VolumeDown)},
        {6, new ShortcutEvent(EventAction.MasterVolumeUp, DeviceRole.None, Type.VolumeUp)},

        //ChatCapture volume
        {7, new ShortcutEvent(EventAction.MicVolumeMute, DeviceRole.ChatCapture, Type.Mute)},
        {8, new ShortcutEvent(EventAction.MicVolumeDown, DeviceRole.ChatCapture, Type.VolumeDown)},
        {9, new ShortcutEvent(EventAction.MicVolumeUp, DeviceRole.ChatCapture, Type.VolumeUp)},

        //ChatRender volume
        {10, new ShortcutEvent(EventAction.ChatVolumeMute, DeviceRole.ChatRender, Type.Mute)},
        {11, new ShortcutEvent(EventAction.ChatVolumeDown, DeviceRole.ChatRender, Type.VolumeDown)},
        {12, new ShortcutEvent(EventAction.ChatVolumeUp, DeviceRole.ChatRender, Type.VolumeUp)},

        //Media volume
        {13, new ShortcutEvent(EventAction.MediaVolumeMute, DeviceRole.Media, Type.Mute)},
        {14, new ShortcutEvent(EventAction.MediaVolumeDown, DeviceRole.Media, Type.VolumeDown)},
        {15, new ShortcutEvent(EventAction.MediaVolumeUp, DeviceRole.Media, Type.VolumeUp)},

        //Game volume
        {16, new ShortcutEvent(EventAction.GameVolumeMute, DeviceRole.Game, Type.Mute)},
        {17, new ShortcutEvent(EventAction.GameVolumeDown, DeviceRole.Game, Type.VolumeDown)},
        {18, new ShortcutEvent(EventAction.GameVolumeUp, DeviceRole.Game, Type.VolumeUp)},

        //AUX volume
        {19, new ShortcutEvent(EventAction.AuxVolumeMute, DeviceRole.Aux, Type.Mute)},
        {20, new ShortcutEvent(EventAction.AuxVolumeDown, DeviceRole.Aux, Type.VolumeDown)},
        {21, new ShortcutEvent(EventAction.AuxVolumeUp, DeviceRole.Aux, Type.VolumeUp)},

        //Master
        {22, new ShortcutEvent(EventAction.MasterMonitorVolumeMute, DeviceRole.None, Type.Mute)},
        {23, new ShortcutEvent(EventAction.MasterMonitorVolumeDown, DeviceRole.None, Type.VolumeDown)},
        {24, new ShortcutEvent(EventAction.MasterMonitorVolumeUp, DeviceRole.None, Type.VolumeUp)},
        {25, new ShortcutEvent(EventAction.MasterStreamVolumeMute, DeviceRole.None, Type.Mute)},
        {26, new ShortcutEvent(EventAction.MasterStreamVolumeDown, DeviceRole.None, Type.VolumeDown)},
        {27, new ShortcutEvent(EventAction.MasterStreamVolumeUp, DeviceRole.None, Type.VolumeUp)},

        //ChatCapture
        {28, new ShortcutEvent(EventAction.MicMonitorVolumeMute, DeviceRole.ChatCapture, Type.Mute)},
        {29, new ShortcutEvent(EventAction.MicMonitorVolumeDown, DeviceRole.ChatCapture, Type.VolumeDown)},
        {30, new ShortcutEvent(EventAction.MicMonitorVolumeUp, DeviceRole.ChatCapture, Type.VolumeUp)},
        {31, new ShortcutEvent(EventAction.MicStreamVolumeMute, DeviceRole.ChatCapture, Type.Mute)},
        {32, new ShortcutEvent(EventAction.MicStreamVolumeDown, DeviceRole.ChatCapture, Type.VolumeDown)},
        {33, new ShortcutEvent(EventAction.MicStreamVolumeUp, DeviceRole.ChatCapture, Type.VolumeUp)},

        //ChatRender
        {34, new ShortcutEvent(EventAction.ChatMonitorVolumeMute, DeviceRole.ChatRender, Type.Mute)},
        {35, new ShortcutEvent(EventAction.ChatMonitorVolumeDown, DeviceRole.ChatRender, Type.VolumeDown)},
        {36, new ShortcutEvent(EventAction.ChatMonitorVolumeUp, DeviceRole.ChatRender, Type.VolumeUp)},
        {37, new ShortcutEvent(EventAction.ChatStreamVolumeMute, DeviceRole.ChatRender, Type.Mute)},
        {38, new ShortcutEvent(EventAction.ChatStreamVolumeDown, DeviceRole.ChatRender, Type.VolumeDown)},
        {39, new ShortcutEvent(EventAction.ChatStreamVolumeUp, DeviceRole.ChatRender, Type.VolumeUp)},

        //Media
        {40, new ShortcutEvent(EventAction.MediaMonitorVolumeMute, DeviceRole.Media, Type.Mute)},
        {41, new ShortcutEvent(EventAction.MediaMonitorVolumeDown, DeviceRole.Media, Type.VolumeDown)},
        {42, new ShortcutEvent(EventAction.MediaMonitorVolumeUp, DeviceRole.Media, Type.VolumeUp)},
        {43, new ShortcutEvent(EventAction.MediaStreamVolumeMute, DeviceRole.Media, Type.Mute)},
        {44, new ShortcutEvent(EventAction.MediaStreamVolumeDown, DeviceRole.Media, Type.VolumeDown)},
        {45, new ShortcutEvent(EventAction.MediaStreamVolumeUp, DeviceRole.Media, Type.VolumeUp)},

        //Game
        {46, new ShortcutEvent(EventAction.GameMonitorVolumeMute, DeviceRole.Game, Type.Mute)},
        {47, new ShortcutEvent(EventAction.GameMonitorVolumeDown, DeviceRole.Game, Type.VolumeDown)},
        {48, new ShortcutEvent(EventAction.GameMonitorVolumeUp, DeviceRole.Game, Type.VolumeUp)},
        {49, new ShortcutEvent(EventAction.GameStreamVolumeMute, DeviceRole.Game, Type.Mute)},
        {50, new ShortcutEvent(EventAction.GameStreamVolumeDown, DeviceRole.Game, Type.VolumeDown)},
        {51, new ShortcutEvent(EventAction.GameStreamVolumeUp, DeviceRole.Game, Type.VolumeUp)},

        //AUX
        {52, new ShortcutEvent(EventAction.AuxMonitorVolumeMute, DeviceRole.Aux, Type.Mute)},
        {53, new ShortcutEvent(EventAction.AuxMonitorVolumeDown, DeviceRole.Aux, Type.VolumeDown)},
        {54, new ShortcutEvent(EventAction.AuxMonitorVolumeUp, DeviceRole.Aux, Type.VolumeUp)},
        {55, new ShortcutEvent(EventAction.AuxStreamVolumeMute, DeviceRole.Aux, Type.Mute)},
        {56, new ShortcutEvent(EventAction.AuxStreamVolumeDown, DeviceRole.Aux, Type.VolumeDown)},
        {57, new ShortcutEvent(EventAction.AuxStreamVolumeUp, DeviceRole.Aux, Type.VolumeUp)},

        //Game
        {59, new ShortcutEvent(EventAction.GameVolumeMuteOn, DeviceRole.Game, Type.MuteOn)},
        {60, new ShortcutEvent(EventAction.GameVolumeMuteOff, DeviceRole.Game, Type.MuteOff)},

        //ChatRender
        {61, new ShortcutEvent(EventAction.ChatVolumeMuteOn, DeviceRole.ChatRender, Type.MuteOn)},
        {62, new ShortcutEvent(EventAction.ChatVolumeMuteOff, DeviceRole.ChatRender, Type.MuteOff)},

        //Media
        {63, new ShortcutEvent(EventAction.MediaVolumeMuteOn, DeviceRole.Media, Type.MuteOn)},
        {64, new ShortcutEvent(EventAction.MediaVolumeMuteOff, DeviceRole.Media, Type.MuteOff)},

        //AUX
        {65, new ShortcutEvent(EventAction.AuxVolumeMuteOn, DeviceRole.Aux, Type.MuteOn)},
        {66, new ShortcutEvent(EventAction.AuxVolumeMuteOff, DeviceRole.Aux, Type.MuteOff)},

        //ChatCapture
        {67, new ShortcutEvent(EventAction.MicVolumeMuteOn, DeviceRole.ChatCapture, Type.MuteOn)},
        {68, new ShortcutEvent(EventAction.MicVolumeMuteOff, DeviceRole.ChatCapture, Type.MuteOff)},
    };

    /// <summary>
    /// This is the membership test that the getters rely on. It returns false for any unlisted id,
    /// such as 3 or 58.
    /// </summary>
    public static bool IsSonarShortcut(int shortcutId)
    {
        return _sonarShortcuts.ContainsKey(shortcutId);
    }

    /// <summary>
    /// Indexes the table directly, so an unlisted id throws KeyNotFoundException instead of
    /// returning a default action. Example: 60 gives GameVolumeMuteOff.
    /// </summary>
    public static EventAction GetShortcutAction(int shortcutId)
    {
        return _sonarShortcuts[shortcutId].Action;
    }

    /// <summary>
    /// Uses the same lookup as GetShortcutAction. For the master ids 4–6 and 22–27 it returns
    /// DeviceRole.None, which is a real table value and not a failed lookup; unknown ids throw.
    /// </summary>
    public static DeviceRole GetShortcutRole(int shortcutId)
    {
        return _sonarShortcuts[shortcutId].Role;
    }

    /// <summary>
    /// Ids 59–68 return MuteOn or MuteOff, while ids 4–57 return Mute, VolumeDown or VolumeUp.
    /// Unknown ids throw, as with the other getters.
    /// </summary>
    public static Type GetShortcutType(int shortcutId)
    {
        return _sonarShortcuts[shortcutId].Type;
    }
}
