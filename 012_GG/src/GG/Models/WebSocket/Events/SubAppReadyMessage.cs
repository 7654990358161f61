/*
 * Builds the sub-app-ready event, whose runtime ExpandoObject payload carries the sub-app name and
 * its metadata.
 */
using GG.Models.SubApps;
namespace GG.Models.WebSocket.Events;

public static class SubAppReadyMessage {
    public static readonly string s_subAppReady = "EVENT_SUB_APP_READY";

    public static WebSocketEvent Build(string subAppName, SubAppMetadata? metadata) {
        dynamic data = new System.Dynamic.ExpandoObject();
        data.subAppName = subAppName;
        // Metadata may be null, but the member is added even then, so the payload always has a
        // metadata entry.
        data.metadata = metadata;

        var eventToBuild = new WebSocketEvent() {
            Event = s_subAppReady,
            Data = data
        };
        return eventToBuild;
    }
}
