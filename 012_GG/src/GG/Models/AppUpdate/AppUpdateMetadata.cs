/*
 * Holds the update-check data for one application as a JSON-mapped record. Each property binds to
 * a snake_case key through JsonPropertyName, so renaming a C# property leaves the wire format
 * unchanged.
 */
using System.Text.Json.Serialization;

namespace GG.Models.AppUpdate;

/// <summary>
/// Required properties must be set when the record is built in code, and System.Text.Json rejects
/// input that omits their keys.
/// </summary>
public record AppUpdateMetadata
{
    [JsonPropertyName("application_name")]
    public required string ApplicationName { get; set; }
    [JsonPropertyName("checksum")]
    public required string Checksum { get; set; }
    [JsonPropertyName("page_url")]
    public required string PageURL { get; set; }
    [JsonPropertyName("file_size")]
    public long FileSize { get; set; }
    [JsonPropertyName("is_update_download_ready")]
    public bool IsUpdateDownloadReady { get; set; }
    [JsonPropertyName("is_update_install_ready")]
    public bool IsUpdateInstallReady { get; set; }
    [JsonPropertyName("is_update_downloading")]
    public bool IsUpdateDownloading { get; set; }
    /// <summary>
    /// OSVersion maps to the platform_version key, not to a key named after the property.
    /// </summary>
    [JsonPropertyName("platform_version")]
    public required string OSVersion { get; set; }
    [JsonPropertyName("platform")]
    public required string Platform { get; set; }
    [JsonPropertyName("failure_count")]
    public int FailureCount { get; set; }
    [JsonPropertyName("type")]
    public required string Type { get; set; }
    [JsonPropertyName("update_available")]
    public bool UpdateAvailable { get; set; }
    [JsonPropertyName("version")]
    public required string Version { get; set; }
    [JsonPropertyName("application")]
    public required string Application { get; set; }
    [JsonPropertyName("installer_url")]
    public required string InstallerURL { get; set; }
}
