/*
 * A subset of SubApp's settings in which ExecutableName is required and nothing is excluded from
 * JSON.
 */
namespace GG.Models.SubApps;

public record SubAppConfiguration
{
    // OTHER
    public required string Name { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsWindowsSupported { get; set; }
    public required string ExecutableName { get; set; }
    public bool ToggleViaSettings { get; set; }
    public bool AutoStart { get; set; }
}
