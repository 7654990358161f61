/*
 * Builds the event signalling that a performance coach shortcut ran. It sets only the event name
 * and leaves Data unset.
 */
using System.Text.Json.Serialization;
namespace GG.Models.WebSocket.Events;

public static class PerformanceCoachShortcutExecutedMessage {
    public static readonly string s_performanceCoachShortcutExecuted = "EVENT_PERFORMANCE_COACH_SHORTCUT_EXECUTED";

    public static WebSocketEvent Build() {
        var eventToBuild = new WebSocketEvent() {
            Event = s_performanceCoachShortcutExecuted,
        };
        return eventToBuild;
    }
}
