/*
 * JSON shapes of the device module manifest: a version string and a list of modules, each giving
 * its id, version, minimum IO and GG versions and the device interfaces it supports.
 */
using System.Text.Json.Serialization;
using GG.Services.Utilities.JsonConverters;

namespace GG.Services.DeviceModuleLoader;

public class ModulesManifest
{
    /// <summary>
    /// Defaults keep these properties non-null when the JSON leaves them out.
    /// </summary>
    [JsonPropertyName("manifestVersion")]
    public string ManifestVersion { get; init; } = string.Empty;

    [JsonPropertyName("modules")]
    public IReadOnlyList<ModuleInfo> Modules { get; init; } = [];
}

public class ModuleInfo
{
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    [JsonPropertyName("version")]
    public string Version { get; init; } = string.Empty;

    [JsonPropertyName("supportedDeviceInterfaces")]
    public IReadOnlyList<DeviceInterfaceInfo> SupportedDeviceInterfaces { get; init; } = [];

    [JsonPropertyName("minimumIOVersion")]
    public string MinimumIOVersion { get; init; } = string.Empty;

    [JsonPropertyName("minimumGGVersion")]
    public string MinimumGGVersion { get; init; } = string.Empty;
}
public class DeviceInterfaceInfo
{
    /// <summary>
    /// These four numeric fields are read through UShortFlexibleConverter rather than the default
    /// number handling.
    /// </summary>
    [JsonPropertyName("vid")]
    [JsonConverter(typeof(UShortFlexibleConverter))]
    public ushort Vid { get; init; }

    [JsonPropertyName("pid")]
    [JsonConverter(typeof(UShortFlexibleConverter))]
    public ushort Pid { get; init; }

    [JsonPropertyName("usage")]
    [JsonConverter(typeof(UShortFlexibleConverter))]
    public ushort Usage { get; init; }

    [JsonPropertyName("usagePage")]
    [JsonConverter(typeof(UShortFlexibleConverter))]
    public ushort UsagePage { get; init; }

    /// <summary>
    /// Null when the JSON leaves it out, which keeps an absent interface number distinct from
    /// interface 0.
    /// </summary>
    [JsonPropertyName("interfaceNum")]
    public int? InterfaceNum { get; init; }
}
