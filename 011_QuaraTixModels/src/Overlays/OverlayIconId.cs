namespace QuaraTix.Models.Overlays {
    /// <summary>
    /// Values are implicit, so new icons belong at the end to keep the numbers of existing ones.
    /// </summary>
    public enum OverlayIconId {
        Default,
        Steelseries,
        Moments,
        LowBattery,
        Sonar,
        Speaker,
        SpeakerMuted,
        // these are to stream icons
        AuxVad,
        ChatVad,
        GameVad,
        MasterVad,
        MediaVad,
        MicVad,
        // these are unused icons
        // left these here as we might need ones of them
        VolumeLevelUp,
        VolumeLevelDown,
        HeadphoneOut,
        LineOut,
        NextDevice,
        PreviousDevice,
    }
}
