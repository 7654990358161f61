using System.Text.Json.Serialization;
namespace GG.Models.WebSocket.Events;

/// <summary>
/// Sends a shortcut id to the native client. The event name is public so the listener side can
/// refer to it.
/// </summary>
public static class KeyboardShortcutMessage {
    // Note: This does not follow convention in other code as it needs to match what the native client is listening for
    public static readonly string s_keyboardShortcut = "EVENT_KEYBOARD_SHORTCUT";

    public static WebSocketEvent Build(int shortcutId) {
        var eventToBuild = new WebSocketEvent() {
            Event = s_keyboardShortcut,
            Data = new KeyboardShortcutData() {
                ShortcutId = shortcutId
            }
        };
        return eventToBuild;
    }

    public sealed record KeyboardShortcutData() {
        /// <summary>
        /// The key is "ShortcutId" in Pascal case, unlike the camelCase keys elsewhere, because the
        /// native client expects this spelling.
        /// </summary>
        [JsonPropertyName("ShortcutId")]
        public int ShortcutId { get; set; }
    }
}
