using Newtonsoft.Json;

namespace QuaraTix.Services.GGWebSocket.Sockets.Models
{
    /// <summary>
    /// Wire shape for both directions: a JSON object with "event" and "data" keys.
    /// </summary>
    public class WebSocketEvent
    {
        /// <summary>
        /// The type of the event
        /// </summary>
        [JsonProperty(PropertyName = "event")]
        public string Event { get; set; } = default!;

        /// <summary>
        /// The data of the event
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public object Data { get; set; } = default!;
    }
}
