/*
 * Holds one event name string for device chat mix events.
 */
namespace QuaraTix.Services.Constants;

public static class GGEvents
{
    public static readonly string EventDeviceChatmix = "EVENT_DEVICE_CHATMIX";
}
