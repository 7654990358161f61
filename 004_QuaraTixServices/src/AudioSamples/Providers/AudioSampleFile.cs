using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.AudioSamples.Providers;

/// <summary>
/// An audio sample's id, device role and absolute file path.
/// </summary>
public record AudioSampleFile(string Id, DeviceRole Role, string FullPath);
