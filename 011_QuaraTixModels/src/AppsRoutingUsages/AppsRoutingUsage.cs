using Newtonsoft.Json;

namespace QuaraTix.Models.AppsRoutingUsages
{
    /// <summary>
    /// No naming strategy is set here. Each JSON key comes from its JsonProperty attribute, so
    /// renaming a C# property keeps the wire name.
    /// </summary>
    public record AppsRoutingUsage
    {
        /// <summary>
        /// Counts are stored as given. Negatives are accepted, and nothing here checks that
        /// AppsRoutingCount matches the sum of the per-source counts.
        /// </summary>
        public AppsRoutingUsage(
            int appsRoutingCount,
            int fromGameCount,
            int fromChatCount,
            int fromMediaCount,
            int fromAuxCount,
            int fromNoVadCount
        )
        {
            AppsRoutingCount = appsRoutingCount;   
            FromGameCount = fromGameCount;
            FromChatCount = fromChatCount;
            FromMediaCount = fromMediaCount;
            FromAuxCount = fromAuxCount;
            FromNoVadCount = fromNoVadCount;
        }

        /// <summary>
        /// Gets or sets the number of apps routing.
        /// </summary>
        [JsonProperty("apps_routing_count")]
        public int AppsRoutingCount { get; set; }
        
        /// <summary>
        /// Gets or sets the number of apps from the Game feature.
        /// </summary>
        [JsonProperty("from_game_count")]
        public int FromGameCount { get; set; }
        
        /// <summary>
        /// Gets or sets the number of apps from the Chat feature.
        /// </summary>
        [JsonProperty("from_chat_count")]
        public int FromChatCount { get; set; }
        
        /// <summary>
        /// Gets or sets the number of apps from the Media feature.
        /// </summary>
        [JsonProperty("from_media_count")]
        public int FromMediaCount { get; set; }

        /// <summary>
        /// Gets or sets the number of apps from the IOs.
        /// </summary>
        [JsonProperty("from_aux_count")]
        public int FromAuxCount { get; set; }

        /// <summary>
        /// Gets or sets the number of apps from a non-VAD device.
        /// </summary>
        [JsonProperty("from_no_vad_count")]
        public int FromNoVadCount { get; set; }
    }
}
