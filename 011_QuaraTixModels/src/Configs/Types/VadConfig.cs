/*
 * Base of these config records; its sealed ToString makes derived records print as JSON.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Configs.Types;

public abstract record VadConfig
{
    [JsonProperty("globalEnableState")]
    public bool GlobalEnableState { get; set; } = true;

    public sealed override string ToString() => JsonConvert.SerializeObject(value: this);
}
