/*
 * Mutable record of three nullable device identifiers, each null by default.
 */
namespace QuaraTix.Models.Fallback;

public record LastSelectedDevice
{
    public string? MmDeviceId { get; set; }

    public string? HardwareId { get; set; }

    public string? DeviceName { get; set; }
}
