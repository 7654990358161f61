/*
 * Lists the actions that can be raised for volume up, down and mute, for previous and next device,
 * for chat mix, for the monitor and stream mixes, for headphone and line outputs and for explicit
 * mute on and off, grouped by channel.
 */
namespace QuaraTix.Models.EventsActions

{
    public enum EventAction

    {

        /// <summary>
        /// No values are given explicitly, so each member's number is its position: MasterVolumeUp
        /// is 0, MasterVolumeDown is 1 and MicVolumeUp is 3. Inserting or reordering members shifts
        /// the number of every member after it, which matters wherever these values are stored or
        /// compared as integers.
        /// </summary>
        MasterVolumeUp,





        MasterVolumeDown,





        MasterVolumeMute,





        MicVolumeUp,





        MicVolumeDown,





        MicVolumeMute,





        MicPreviousDevice,





        MicNextDevice,





        ChatVolumeUp,





        ChatVolumeDown,





        ChatVolumeMute,





        ChatPreviousDevice,





        ChatNextDevice,





        ChatMixChat,





        ChatMixGame,





        MediaVolumeUp,





        MediaVolumeDown,





        MediaVolumeMute,





        MediaPreviousDevice,





        MediaNextDevice,





        GameVolumeUp,





        GameVolumeDown,





        GameVolumeMute,





        GamePreviousDevice,





        GameNextDevice,





        AuxVolumeUp,





        AuxVolumeDown,





        AuxVolumeMute,





        AuxPreviousDevice,





        AuxNextDevice,





        MasterMonitorVolumeUp,





        MasterMonitorVolumeDown,





        MasterMonitorVolumeMute,





        /// <summary>
        /// Only the monitor and stream variants have a Changed member; the plain channel groups
        /// have none.
        /// </summary>
        MasterMonitorVolumeChanged,





        MasterStreamVolumeUp,





        MasterStreamVolumeDown,





        MasterStreamVolumeMute,





        MasterStreamVolumeChanged,





        /// <summary>
        /// From the mic groups on, Changed comes before Mute, the reverse of the master groups;
        /// this affects only the numbering.
        /// </summary>
        MicMonitorVolumeUp,





        MicMonitorVolumeDown,





        MicMonitorVolumeChanged,





        MicMonitorVolumeMute,





        MicStreamVolumeUp,





        MicStreamVolumeDown,





        MicStreamVolumeChanged,





        MicStreamVolumeMute,





        ChatMonitorVolumeUp,





        ChatMonitorVolumeDown,





        ChatMonitorVolumeChanged,





        ChatMonitorVolumeMute,





        ChatStreamVolumeUp,





        ChatStreamVolumeDown,





        ChatStreamVolumeChanged,





        ChatStreamVolumeMute,





        MediaMonitorVolumeUp,





        MediaMonitorVolumeDown,





        MediaMonitorVolumeChanged,





        MediaMonitorVolumeMute,





        MediaStreamVolumeUp,





        MediaStreamVolumeDown,





        MediaStreamVolumeChanged,





        MediaStreamVolumeMute,





        GameMonitorVolumeUp,





        GameMonitorVolumeDown,





        GameMonitorVolumeChanged,





        GameMonitorVolumeMute,





        GameStreamVolumeUp,





        GameStreamVolumeDown,





        GameStreamVolumeChanged,





        GameStreamVolumeMute,





        AuxMonitorVolumeUp,





        AuxMonitorVolumeDown,





        AuxMonitorVolumeChanged,





        AuxMonitorVolumeMute,





        AuxStreamVolumeUp,





        AuxStreamVolumeDown,





        AuxStreamVolumeChanged,





        AuxStreamVolumeMute,





        /// <summary>
        /// Output controls pair a mute with a volume member for the headphone and line outputs.
        /// </summary>
        HeadphoneOutMute,





        HeadphoneOutVolume,





        LineOutMute,





        LineOutVolume,





        OutPathSwitch,
        /// <summary>
        /// Separate On and Off members for each channel's mute, in addition to the single Mute
        /// members above; being last, they have the highest numbers.
        /// </summary>
        GameVolumeMuteOn,
        GameVolumeMuteOff,
        ChatVolumeMuteOn,
        ChatVolumeMuteOff,
        MediaVolumeMuteOn,
        MediaVolumeMuteOff,
        AuxVolumeMuteOn,
        AuxVolumeMuteOff,
        MicVolumeMuteOn,
        MicVolumeMuteOff,
    }

}
