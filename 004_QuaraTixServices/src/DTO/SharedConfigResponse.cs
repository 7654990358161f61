using System;
using Newtonsoft.Json;

namespace QuaraTix.Services.DTO;

/// <summary>
/// Represents the response object containing information about a shared configuration.
/// </summary>
public class SharedConfigResponse
{
    /// <summary>
    /// Gets or sets the share URL associated with the configuration.
    /// </summary>
    [JsonProperty("shareUrl")]
    public Uri ShareUrl { get; set; }
}
