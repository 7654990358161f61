namespace QuaraTix.Services.AudioSamples
{
    using Models.AudioSettings;

    /// <summary>
    /// Wrap an audio sample information.
    /// </summary>
    /// <param name="Id">The audio unique Id.</param>
    /// <param name="Role">The role where the device is used.</param>
    /// <param name="FullPath">The full path on disk where the sample is.</param>
    public record AudioSampleFile(string Id, DeviceRole Role, string FullPath);
}
