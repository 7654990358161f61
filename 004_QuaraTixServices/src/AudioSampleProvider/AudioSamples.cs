using System;
using System.Collections.Generic;
using System.IO;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSample;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.AudioSampleProvider
{
    /// <summary>
    /// Class <c>AudioSamples</c> is the implementation of the <c>IAudioSamples</c> interface.
    /// </summary>
    public class AudioSamples : IAudioSamples
    {
        private const string RECORDING_FILE_NAME = "record.wav";

        private readonly ILogger _logger;
        private readonly ISamplesProvider _samplesProvider;
        private readonly string _audioSamplesPath;

        /// <summary>
        /// The cache is keyed by role alone. Once a role is cached, later calls get that list back
        /// whatever pattern they pass.
        /// </summary>
        private readonly Dictionary<DeviceRole, List<AudioSample>> _audioSamples =
            new Dictionary<DeviceRole, List<AudioSample>>();

        /// <summary>
        /// Instantiates a new instance of the <c>AudioSamples</c> class.
        /// </summary>
        /// <param name="logger">Logging service.</param>
        /// <param name="samplesProvider">Samples present in the directory.</param>
        /// <param name="audioSamplesPath">Root path to the directory containing the audio samples for reference and simulations.</param>
        public AudioSamples(ILogger logger, ISamplesProvider samplesProvider, string audioSamplesPath)
        {
            // A null logger or provider fails here rather than on the first lookup.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _samplesProvider = samplesProvider ?? throw new ArgumentNullException(nameof(samplesProvider));

            // An empty path is rejected too, so every combined sample path has a root.
            if (string.IsNullOrEmpty(audioSamplesPath))
            {
                throw new ArgumentNullException(nameof(audioSamplesPath));
            }

            _audioSamplesPath = audioSamplesPath;
        }

        /// <summary>
        /// Get a list of audio samples.
        /// </summary>
        /// <param name="role"><c>DeviceRole</c> of the audio samples folder.</param>
        /// <param name="researchPattern">Pattern used to filter the audio files in the directory.</param>
        /// <returns>List of audio samples.</returns>
        public List<AudioSample> Get(DeviceRole role, string researchPattern)
        {
            // Only non-empty results are stored, so a role whose folder is empty or unknown is
            // scanned again on every call.
            if (!_audioSamples.TryGetValue(role, out var audioSamples))
            {
                audioSamples = GetAudioSamplesForRole(role, researchPattern);
                if (audioSamples != null && audioSamples.Count > 0)
                {
                    _audioSamples[role] = audioSamples;
                }
            }

            // This may be null for a role with no folder name. A cached list is returned as the
            // same instance, so changes made by a caller show up in later calls.
            return audioSamples;
        }

        /// <summary>
        /// Return the full path to the test sample run produced by the audio quality wizard.
        /// </summary>
        /// <returns>Full path.</returns>
        public string GetCaptureDefaultFullPath()
        {
            // With root "samples" this gives "samples\chatCapture\record.wav". The file need not
            // exist.
            return Path.Combine(_audioSamplesPath, GetFolderName(DeviceRole.Capture), RECORDING_FILE_NAME);
        }

        /// <summary>
        /// Get audio samples associated with a role.
        /// </summary>
        /// <param name="role"><c>DeviceRole</c> of the audio samples folder.</param>
        /// <param name="researchPattern">Pattern used to filter the audio files in the directory.</param>
        /// <returns>List of audio samples.</returns>
        private List<AudioSample> GetAudioSamplesForRole(DeviceRole role, string researchPattern)
        {
            var subFolderName = GetFolderName(role);

            // Returning null here stops an unknown role from listing files in the root folder
            // itself.
            if (string.IsNullOrEmpty(subFolderName))
            {
                return null;
            }

            var samplesDirectory = Path.Combine(_audioSamplesPath, subFolderName);
            // Exceptions from the provider propagate, and nothing is cached for the role.
            var listPaths = _samplesProvider.GetSamplesPath(samplesDirectory, researchPattern);

            var result = new List<AudioSample>();
            foreach (var path in listPaths)
            {
                // The sample name is the file name without extension: "game\beep.wav" gives
                // "beep".
                result.Add(new AudioSample(role, Path.GetFileNameWithoutExtension(path), path));
            }

            return result;
        }

        /// <summary>
        /// Get folder name associated with the device role.
        /// </summary>
        /// <param name="role"><c>DeviceRole</c> of the audio samples folder.</param>
        /// <returns>Folder name.</returns>
        private string GetFolderName(DeviceRole role)
        {
            switch (role)
            {
                case DeviceRole.ChatRender:
                    return "chatRender";

                case DeviceRole.Game:
                    return "game";

                case DeviceRole.Capture:
                    return "chatCapture";

                // Any role without a folder logs this and returns an empty name, which callers
                // treat as "no samples".
                default:
                    _logger.Information($"Requested folder name for device role {role} is empty");
                    return string.Empty;
            }
        }
    }
}
