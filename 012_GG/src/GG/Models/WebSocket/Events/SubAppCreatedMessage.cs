/*
 * Builds the sub-app-created event, whose payload names the sub-app.
 */
namespace GG.Models.WebSocket.Events;

public static class SubAppCreatedMessage {
    public static readonly string s_subAppCreated = "EVENT_SUB_APP_CREATED";

    public static WebSocketEvent Build(string subAppName) {
        // The payload is an ExpandoObject given one member, subAppName, at runtime instead of a
        // typed record.
        dynamic data = new System.Dynamic.ExpandoObject();
        data.subAppName = subAppName;

        var eventToBuild = new WebSocketEvent() {
            Event = s_subAppCreated,
            Data = data
        };
        return eventToBuild;
    }
}
