/*
 * Builds the WebSocket event reporting that a named sub-app shut down.
 */
namespace GG.Models.WebSocket.Events;

public static class SubAppShutdownMessage
{
    public static readonly string s_subAppShutdown = "EVENT_SUB_APP_SHUTDOWN";

    public static WebSocketEvent Build(string subAppName)
    {
        // An ExpandoObject gives the payload a single runtime member, subAppName, without a
        // dedicated payload type.
        dynamic payload = new System.Dynamic.ExpandoObject();
        payload.subAppName = subAppName;

        return new WebSocketEvent
        {
            Event = s_subAppShutdown,
            Data = payload
        };
    }
}
