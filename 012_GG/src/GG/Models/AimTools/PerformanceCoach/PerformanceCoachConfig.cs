/*
 * Holds whether the performance coach is on and which key combination triggers it, bound to the
 * JSON keys "enabled" and "shortcut".
 */
using System.Text.Json.Serialization;
using GG.Models.InputLib;

namespace GG.Models.AimTools.PerformanceCoach;

public class PerformanceCoachConfig
{
    [JsonPropertyName("enabled")] public bool Enabled { get; set; }

    /// <summary>
    /// Because this property is required, System.Text.Json rejects input without "shortcut", while
    /// a missing "enabled" simply leaves Enabled false.
    /// </summary>
    [JsonPropertyName("shortcut")] public required ComboTrigger Shortcut { get; set; }
}
