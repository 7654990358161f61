/*
 * Wraps engine devices in a list that starts empty, not null.
 */
using System.Collections.Generic;

namespace QuaraTix.Models.AudioDeviceMetadata;

public record EngineDevices
{
    public IEnumerable<EngineDevice> Devices { get; set; } = new List<EngineDevice>();
}
