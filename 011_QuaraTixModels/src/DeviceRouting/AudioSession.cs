using Newtonsoft.Json;

namespace QuaraTix.Models.DeviceRouting
{
    /// <summary>
    /// The the audio sessions that an application has.
    /// An application can produce multiple audio sessions and play on multiple audio devices at the same time.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public record AudioSession(
        string Id,
        string ProcessName,
        int ProcessId,
        bool IsSystemSound,
        AudioSessionState State,
        string DisplayName,
        bool IsRoutingErrorProne,
        bool RoutingErrorDetected)
    {
        /// <summary>
        /// Parameterless constructor for Newtonsoft.Json to create the record before filling
        /// properties; strings start null and State starts Inactive.
        /// </summary>
        public AudioSession()
            : this(null, null, 0, false, AudioSessionState.Inactive, null, false, false)
        {
        }

        /// <summary>
        /// Redeclared with a setter, so each positional property stays mutable after construction.
        /// </summary>
        public string Id { get; set; } = Id;

        public string ProcessName { get; set; } = ProcessName;

        public int ProcessId { get; set; } = ProcessId;

        public bool IsSystemSound { get; set; } = IsSystemSound;

        public AudioSessionState State { get; set; } = State;

        public string DisplayName { get; set; } = DisplayName;

        public bool IsRoutingErrorProne { get; set; } = IsRoutingErrorProne;

        public bool RoutingErrorDetected { get; set; } = RoutingErrorDetected;
    }
}
