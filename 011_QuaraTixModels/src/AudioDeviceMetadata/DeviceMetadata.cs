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
    bool IsWirelessSupported);
