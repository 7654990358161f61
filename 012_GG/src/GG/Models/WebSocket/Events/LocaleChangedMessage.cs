/*
 * Builds the locale-changed WebSocket event, which carries only its name and leaves Data unset.
 */
namespace GG.Models.WebSocket.Events;

public static class LocaleChangedMessage {
    public static readonly string s_localeChanged = "EVENT_LOCALE_CHANGED";

    public static WebSocketEvent Build() {
        var eventToBuild = new WebSocketEvent() {
            Event = s_localeChanged
        };
        return eventToBuild;
    }
}
