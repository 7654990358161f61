/*
 * Builds the WebSocket event reporting that a named sub-app is starting.
 */
namespace GG.Models.WebSocket.Events;

public static class SubAppStartingMessage
{
    public static readonly string s_subAppStarting = "EVENT_SUB_APP_STARTING";

    public static WebSocketEvent Build(string subAppName)
    {
        // The payload mirrors the shutdown event, differing only in the event name.
        dynamic payload = new System.Dynamic.ExpandoObject();
        payload.subAppName = subAppName;

        return new WebSocketEvent
        {
            Event = s_subAppStarting,
            Data = payload
        };
    }
}
