namespace QuaraTix.Services.AudioSamples
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Models.AudioSettings;
    using Services.Os;

    /// <summary>
    /// Wrap an implementation of managing sample audio files.
    /// </summary>
    public class AudioSampleProvider : IAudioSampleProvider
    {
        /// <summary>
        /// All existed audio samples.
        /// </summary>
        private readonly Dictionary<DeviceRole, Dictionary<string, AudioSampleData>> _audioSamples;
        private readonly IFileSystem _fileSystem;

        /// <inheritdoc/>
        public string CaptureFullPath { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioSampleProvider"/> class with the specified <paramref name="audioSamplesPath"/>.
        /// </summary>
        /// <param name="fileSystem">Where the sample audio files are stored.</param>
        /// <param name="audioSamplesPath">The base path of all audio samples.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="fileSystem"/> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="audioSamplesPath"/> is null or empty.</exception>
        public AudioSampleProvider(IFileSystem fileSystem, string audioSamplesPath)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));

            // An empty path is rejected like a null one, with ArgumentNullException. A
            // whitespace-only path passes.
            if (string.IsNullOrEmpty(audioSamplesPath))
            {
                throw new ArgumentNullException(nameof(audioSamplesPath));
            }

            // The capture recording path sits under the base path but is not part of the role
            // table.
            CaptureFullPath = Path.Combine(audioSamplesPath, "chatCapture/record.ogg");

            // Built once. A duplicate file Id within one role makes ToDictionary throw here.
            _audioSamples = Constants.AudioSamples.RoleFiles.ToDictionary(
                kv => kv.Key,
                kv => kv.Value.ToDictionary(
                    file => file.Id,
                    file => new AudioSampleData(new AudioSampleFile(file.Id, kv.Key, Path.Combine(audioSamplesPath, file.RelativePath)), file.IsDynamic)));
        }

        /// <inheritdoc/>
        public IEnumerable<AudioSampleFile> GetSamples(DeviceRole role)
        {
            // Lazy: a dynamic sample is listed only if its file exists at enumeration time, and
            // each enumeration checks again. An unknown role throws KeyNotFoundException.
            return _audioSamples[role].Values.Where(data => !data.IsDynamic || _fileSystem.Exists(data.Sample.FullPath)).Select(data => data.Sample);
        }

        /// <inheritdoc/>
        public AudioSampleFile GetSample(DeviceRole role, string sampleId)
        {
            // No existence check, even for dynamic samples. An unknown role or id throws
            // KeyNotFoundException.
            return _audioSamples[role][sampleId].Sample;
        }

        private sealed record AudioSampleData(AudioSampleFile Sample, bool IsDynamic);
    }
}
