/*
 * Wraps an Apps instance so it serializes under the subApps key.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.SubApps
{
    public class SubApps
    {
        [JsonProperty("subApps")]
        public Apps SubAppList { get; set; }
    }
}
