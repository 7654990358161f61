/*
 * JSON reply model whose shareUrl property is read into a Uri.
 */
using System;
using Newtonsoft.Json;

namespace QuaraTix.Services.Configs;
public class SharedConfigResponse
{
    [JsonProperty("shareUrl")]
    public Uri ShareUrl { get; set; }
}
