/*
 * Holds one release's update metadata, read from JSON with snake_case keys; System.Text.Json
 * rejects input missing any required member.
 */
#nullable enable
using System;
using System.Text.Json.Serialization;
namespace TORVITRO.Models.AppUpdate;

public record AppMetadata
{
    [JsonPropertyName("application")]
    public required string Application { get; set; }

    [JsonPropertyName("application_name")]
    public required string ApplicationName { get; set; }

    [JsonPropertyName("version")]
    public required string Version { get; set; }

    [JsonPropertyName("platform")]
    public required string Platform { get; set; }

    /// <summary>
    /// The only optional member, so it stays null when the JSON omits it.
    /// </summary>
    [JsonPropertyName("platform_version")]
    public string? PlatformVersion { get; set; }

    /// <summary>
    /// System.Text.Json parses the JSON string into a Uri.
    /// </summary>
    [JsonPropertyName("installer_url")]
    public required Uri InstallerURL { get; set; }

    [JsonPropertyName("type")]
    public required string Type { get; set; }

    [JsonPropertyName("checksum")]
    public required string Checksum { get; set; }

    [JsonPropertyName("page_url")]
    public required Uri PageURL { get; set; }
}
