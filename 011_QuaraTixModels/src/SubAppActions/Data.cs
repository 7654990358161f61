/*
 * Holds an action's optional integer bounds, float step and untyped current value, serialized by
 * Newtonsoft.Json with camel-case names and null bounds or delta left out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.SubAppActions
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record Data
    {
        public Data()
        {
        }

        /// <summary>
        /// Record copy constructor used by with-expressions; Value is assigned by reference, so the
        /// copy shares that object.
        /// </summary>
        protected Data(Data original)
        {
            MinValue = original.MinValue;
            MaxValue = original.MaxValue;
            Delta = original.Delta;
            Value = original.Value;
        }

        [JsonProperty(PropertyName = "minValue", NullValueHandling = NullValueHandling.Ignore)]
        public int? MinValue { get; set; }

        [JsonProperty(PropertyName = "maxValue", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxValue { get; set; }

        [JsonProperty(PropertyName = "delta", NullValueHandling = NullValueHandling.Ignore)]
        public float? Delta { get; set; }

        /// <summary>
        /// Named "value" by the camel-case strategy and written even when null.
        /// </summary>
        public object Value { get; set; }
    }
}
