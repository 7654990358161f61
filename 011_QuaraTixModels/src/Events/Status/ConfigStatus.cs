using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using System;

namespace QuaraTix.Models.Events.Status;

/// <summary>
/// Defines the status of the active Config.
/// </summary>
[JsonObject(ItemRequired = Required.Always, NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ConfigStatus
{
    /// <summary>
    /// Because ItemRequired is Always, Id and Name must be present and non-null in JSON.
    /// </summary>
    public Guid Id { get; set; }

    public string Name { get; set; }
}
