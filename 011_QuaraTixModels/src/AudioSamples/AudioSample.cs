/*
 * Positional record pairing a device role with a sample id and playing flag.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.AudioSamples;

public record AudioSample(DeviceRole Role, string Id, bool IsPlaying);
