using System.Collections.Generic;
using QuaraTix.Models.Features;

namespace QuaraTix.Models.AudioDeviceMetadata;

/// <summary>
/// Positional record, so equality compares SupportedFeatures by reference, not by contents.
/// </summary>
public record DeviceMetadata(
    int EngineDeviceId,
    IEnumerable<Feature> SupportedFeatures,
    string Name,
    bool IsConnected,
    bool IsWirelessSupported)
{
    // The engine service updates these on the stored entry as engine events arrive.
    public int EngineDeviceId { get; set; } = EngineDeviceId;
    public IEnumerable<Feature> SupportedFeatures { get; set; } = SupportedFeatures;
    public bool IsConnected { get; set; } = IsConnected;
    public bool IsWirelessSupported { get; set; } = IsWirelessSupported;
}
