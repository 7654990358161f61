/*
 * Lists and looks up audio samples per device role from the RoleFiles table. It resolves each
 * relative path against the directory passed to the constructor. Files marked dynamic are listed
 * only while they exist on disk, while static ones are always listed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.Os;
using static QuaraTix.Services.Constants.AudioSamples;

namespace QuaraTix.Services.AudioSamples.Providers;

public class AudioSampleProvider : IAudioSampleProvider
{
    private readonly Dictionary<DeviceRole, Dictionary<string, AudioSampleData>> _audioSamples;
    private readonly IFileSystem _fileSystem;

    public string CaptureFullPath { get; }

    public AudioSampleProvider(IFileSystem fileSystem, string audioSamplesPath)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        if (string.IsNullOrEmpty(audioSamplesPath))
        {
            throw new ArgumentNullException(nameof(audioSamplesPath));
        }

        // The chat capture recording has a fixed path under the samples directory, separate from
        // the role table.
        CaptureFullPath = Path.Combine(audioSamplesPath, "chatCapture/record.ogg");

        // Builds role → (id → sample data) from RoleFiles; ToDictionary throws ArgumentException
        // if one role lists the same id twice.
        _audioSamples = RoleFiles.ToDictionary(kv => kv.Key,
            kv => kv.Value.ToDictionary(file => file.Id,
                file => new AudioSampleData(new AudioSampleFile(file.Id, kv.Key, Path.Combine(audioSamplesPath, file.RelativePath)),
                    file.IsDynamic)));
    }

    public IEnumerable<AudioSampleFile> GetSamples(DeviceRole role)
    {
        // A role missing from RoleFiles makes the indexer throw KeyNotFoundException. The
        // existence check runs each time the sequence is enumerated.
        return _audioSamples[role].Values
            .Where(data => !data.IsDynamic || _fileSystem.Exists(data.Sample.FullPath))
            .Select(data => data.Sample);
    }

    public AudioSampleFile GetSample(DeviceRole role, string sampleId)
    {
        // Unlike GetSamples, no file existence check is made; an unknown role or id throws
        // KeyNotFoundException.
        return _audioSamples[role][sampleId].Sample;
    }

    /// <summary>
    ///     Record for combining the audio file and whether it's dynamic or not.
    /// </summary>
    /// <param name="Sample">The audio file</param>
    /// <param name="IsDynamic">Whether the file is dynamically generated</param>
    private sealed record AudioSampleData(AudioSampleFile Sample, bool IsDynamic);
}
