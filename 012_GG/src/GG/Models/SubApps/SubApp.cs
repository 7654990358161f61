/*
 * Record for one sub-application, joining its settings, timestamps, runtime state and metadata.
 * Id, ExecutableName and both timestamps are marked JsonIgnore, so JSON output carries only the
 * name, flags, runtime state and metadata.
 */
using System.Text.Json.Serialization;

namespace GG.Models.SubApps;

public record SubApp
{
    // RELATIONAL
    [JsonIgnore]
    public int Id { get; set; }

    // OTHER
    public required string Name { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsWindowsSupported { get; set; }

    [JsonIgnore]
    public string ExecutableName { get; set; } = null!;
    public bool ToggleViaSettings { get; set; }
    public bool AutoStart { get; set; }
    public bool IsBrowserViewSupported { get; set; }

    // TIMESTAMPS
    [JsonIgnore]
    public DateTimeOffset CreatedAt { get; set; }
    [JsonIgnore]
    public DateTimeOffset UpdatedAt { get; set; }

    // RUNTIME
    public bool IsReady { get; set; } = false;
    public bool IsRunning { get; set; } = false;
    public int ExitCode { get; set; } = 0;

    // METADATA
    public SubAppMetadata Metadata { get; set; } = null!;
    public SubAppSecretMetadata SecretMetadata { get; set; } = null!;
}
