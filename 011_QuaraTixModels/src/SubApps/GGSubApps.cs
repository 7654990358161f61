/*
 * Top-level record whose camelCase subApps key nests the Apps object described above.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.SubApps
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record GGSubApps
    {
        public Apps SubApps { get; set; }
    }
}
