/*
 * Holds a usage total, a duration and a session count, serialized under snake_case JSON names.
 */
using Newtonsoft.Json;
using System;

namespace QuaraTix.Models.VadUsages;

public record VadUsage(TimeSpan Duration, int SessionCount)
{
    [JsonProperty("duration")]
    public TimeSpan Duration { get; set; } = Duration;

    [JsonProperty("session_count")]
    public int SessionCount { get; set; } = SessionCount;
}
