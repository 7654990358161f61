/*
 * Holds three event name strings: one for action data changes, one for volume data and one for
 * chat mix data.
 */
namespace QuaraTix.Services.Constants;

public static class WebSocketEvents
{
    public static readonly string SonarEventActionDataChanged = "EVENT_SUB_APP_ACTIONS_DATA_CHANGED";
    public static readonly string SonarEventVolumeData = "SONAR_EVENT_VOLUME_DATA";
    public static readonly string SonarEventChatMixData = "SONAR_EVENT_CHATMIX_DATA";
}
