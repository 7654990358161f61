/*
 * Finds audio sample files for a device role and caches them per role. Get checks the role cache
 * first. On a miss, GetAudioSamplesForRole maps the role to a subfolder through GetFolderName,
 * asks the samples provider for matching file paths under that folder, and wraps each path in an
 * AudioSample named after the file. GetCaptureDefaultFullPath builds the recording path inside the
 * capture folder from the same root and folder mapping.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuaraTix.Models.AudioSamples;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Logging;
using QuaraTix.Services.AudioSamples.SampleProvider;

namespace QuaraTix.Services.AudioSamples
{
    public class AudioSamples : IAudioSamples
    {
        private const string RECORDING_FILE_NAME = "record.wav";

        private readonly ILogger _logger;
        private readonly ISamplesProvider _samplesProvider;
        private readonly string _audioSamplesPath;
        /// <summary>
        /// The cache is keyed by role only, so once a role has an entry, the search pattern of any
        /// later call for that role is ignored.
        /// </summary>
        private readonly Dictionary<DeviceRole, IEnumerable<AudioSample>> _audioSamples =
                                                            new Dictionary<DeviceRole, IEnumerable<AudioSample>>();

        public AudioSamples(ILogger logger, ISamplesProvider samplesProvider, string audioSamplesPath)
        {
            _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            _samplesProvider = samplesProvider ?? throw new System.ArgumentNullException(nameof(samplesProvider));
            if(string.IsNullOrEmpty(audioSamplesPath))
            {
                throw new System.ArgumentNullException(nameof(audioSamplesPath));
            }

            _audioSamplesPath = audioSamplesPath;
        }

        public IEnumerable<AudioSample> Get(DeviceRole role, string researchPattern)
        {
            using (_ = _logger.TimeAnalysis())
            {
                if (!_audioSamples.TryGetValue(role, out IEnumerable<AudioSample> samples))
                {
                    // Any exception from the provider, such as a missing directory, propagates out
                    // of Get and leaves the cache unchanged.
                    samples = GetAudioSamplesForRole(role, researchPattern);

                    // Empty results are not cached, so a role with no matching files is searched
                    // again on every call.
                    if (samples.Any())
                    {
                        _audioSamples[role] = samples;
                    }
                }

                return samples;
            }
        }

        public string GetCaptureDefaultFullPath()
        {
            return Path.Combine(_audioSamplesPath, GetFolderName(DeviceRole.ChatCapture), RECORDING_FILE_NAME);
        }

        private IEnumerable<AudioSample> GetAudioSamplesForRole(DeviceRole role, string researchPattern)
        {
            string folderName = GetFolderName(role);
            // Roles without a folder mapping yield an empty sequence without touching the file
            // system.
            if (string.IsNullOrEmpty(folderName))
            {
                return Enumerable.Empty<AudioSample>();
            }

            string pathForSamples = Path.Combine(_audioSamplesPath, folderName);
            List<string> listOfPaths = _samplesProvider.GetSamplesPath(pathForSamples, researchPattern);
            List<AudioSample> listOfAudioSamples = new List<AudioSample>();

            foreach(string filePath in listOfPaths)
            {
                // For example, a path ending in "chatRender\ding.wav" becomes a sample named
                // "ding" that keeps the full path.
                listOfAudioSamples.Add(new AudioSample(role, Path.GetFileNameWithoutExtension(filePath), filePath));
            }

            return listOfAudioSamples;
        }

        private string GetFolderName(DeviceRole role)
        {
            switch(role)
            {
                case DeviceRole.ChatRender: return "chatRender";
                case DeviceRole.GameRender: return "game";
                case DeviceRole.ChatCapture: return "chatCapture";
                // Music and MusicFallback share the media folder, so both roles list the same
                // files.
                case DeviceRole.Music:
                case DeviceRole.MusicFallback: return "media";
                default:
                    _logger.Debug($"Requested folder name for device role {role} is empty");
                    return string.Empty;
            }
        }
    }
}
