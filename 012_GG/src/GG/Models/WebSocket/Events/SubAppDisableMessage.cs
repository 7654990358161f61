/*
 * Builds the sub-app-disable event, whose payload names the sub-app.
 */
namespace GG.Models.WebSocket.Events;

public static class SubAppDisableMessage {
    public static readonly string s_subAppDisable = "EVENT_SUB_APP_DISABLE";

    public static WebSocketEvent Build(string subAppName) {
        // As in the created event, a runtime ExpandoObject holds the single subAppName member
        // instead of a typed record.
        dynamic data = new System.Dynamic.ExpandoObject();
        data.subAppName = subAppName;

        var eventToBuild = new WebSocketEvent() {
            Event = s_subAppDisable,
            Data = data
        };
        return eventToBuild;
    }
}
