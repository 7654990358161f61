using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Events.ChatMix {

    /// <summary>
    /// Type of change that the the chatmix knob should simulate
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum ChatChangeType {
        /// <summary>
        /// Relative to the current value
        /// </summary>
        Relative,
        /// <summary>
        /// An absolute value
        /// </summary>
        Absolute,
    }
}
