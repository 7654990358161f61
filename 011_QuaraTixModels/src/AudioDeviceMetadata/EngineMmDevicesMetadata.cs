/*
 * Holds the engine's device list, which stays empty when none is supplied.
 */
using System.Collections.Generic;

namespace QuaraTix.Models.AudioDeviceMetadata;

public record EngineMmDevicesMetadata
{
    public IEnumerable<EngineMmDeviceMetadata> Devices { get; set; } = new List<EngineMmDeviceMetadata>();
}
