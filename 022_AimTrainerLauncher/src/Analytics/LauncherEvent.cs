using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace AimTrainer.Launcher.Analytics
{
    /// <summary>
    /// An analytics event of the launcher: its name and flat string properties, the body that
    /// GG's /analytics/track takes.
    /// </summary>
    public class LauncherEvent
    {
        public LauncherEvent(string name)
        {
            Event = name;
        }

        [JsonPropertyName("event")]
        public string Event { get; }

        [JsonPropertyName("properties")]
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
