using System.Text.Json.Serialization;

namespace GG.Services.AppID;

/// <summary>
/// Represents Application ID entries shared by installer.
/// </summary>
public class AppIDs
{
    /// <summary>
    /// Gets or sets the install ID.
    /// </summary>
    [JsonPropertyName("install_id")]
    public string InstallID { get; set; }

    /// <summary>
    /// Gets or sets the anonymous ID.
    /// </summary>
    [JsonPropertyName("anonymous_id")]
    public string AnonymousID { get; set; }

    private string? _webInstallerID;
    /// <summary>
    /// Gets or sets the web installer ID.
    /// </summary>
    [JsonPropertyName("webinstaller_id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? WebInstallerID
    {
        get => _webInstallerID;
        set
        {
            // Empty values become null so that WhenWritingNull leaves the key out of the file.
            _webInstallerID = string.IsNullOrEmpty(value) ? null : value;
        }
    }

    public AppIDs() { }

    private string? _engineID;
    /// <summary>
    /// Gets or sets the engine ID from guid.json.
    /// </summary>
    [JsonPropertyName("engine_guid")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? EngineID
    {
        get => _engineID;
        set
        {
            // Same normalisation as the web installer ID; an empty engine GUID is not written.
            _engineID = string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
