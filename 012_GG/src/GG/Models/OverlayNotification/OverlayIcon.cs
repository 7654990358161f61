/*
 * Overlay notification icons, where Default is zero and the rest cover brand, battery, audio,
 * device and coach cases.
 */
namespace GG.Models.OverlayNotification;

public enum OverlayIcon
{
    Default,
    SteelSeries,
    Moments,
    LowBattery,
    Sonar,
    Speaker,
    SpeakerMuted,
    SonarAux,
    SonarChat,
    SonarGame,
    SonarMaster,
    SonarMedia,
    SonarMic,
    VolumeLevelUp,
    VolumeLevelDown,
    HeadphoneOut,
    LineOut,
    NextDevice,
    PreviousDevice,
    Coach,
}
