/*
 * Exposes the usage counters kept by the device usage settings repository and the audio routing
 * repository as analytics property dictionaries, and resets both. Device usage keys are turned
 * into snake case and app routing keys are lower-cased. A null source yields an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Models.AppsRoutingUsages;
using QuaraTix.Models.VadUsages;
using QuaraTix.Services.AudioDeviceRouting.Repository;
using QuaraTix.Services.SonarDevices.Repositories;

namespace QuaraTix.Services.Heartbeat.Repository.Usages
{
    public class UsagesRepository : IUsagesRepository
    {
        private readonly ISonarDeviceUsagesSettingsRepository _sonarDeviceUsagesSettingsRepository;
        private readonly IAudioDeviceRoutingRepository _audioDeviceRoutingRepository;

        public UsagesRepository(
            ISonarDeviceUsagesSettingsRepository sonarDeviceUsagesSettingsRepository,
            IAudioDeviceRoutingRepository audioDeviceRoutingRepository)
        {
            _sonarDeviceUsagesSettingsRepository = sonarDeviceUsagesSettingsRepository ??
                                                   throw new ArgumentNullException(
                                                       nameof(sonarDeviceUsagesSettingsRepository));
            _audioDeviceRoutingRepository = audioDeviceRoutingRepository ??
                                            throw new ArgumentNullException(nameof(audioDeviceRoutingRepository));
        }

        public Dictionary<string, VadUsage> GetVadUsageAnalyticsProperties()
        {
            if (_sonarDeviceUsagesSettingsRepository.Usages != null)
            {
                // ToDictionary throws ArgumentException if two keys convert to the same string,
                // such as keys that differ only in the case of their first letter.
                return _sonarDeviceUsagesSettingsRepository.Usages.ToDictionary(
                        x => VadUsageKeyToAnalyticsPropertiesString(x.Key),
                        x => x.Value);
            }

            return new Dictionary<string, VadUsage>();
        }

        public Dictionary<string, AppsRoutingUsage> GetAppRoutingUsagesAnalyticsProperties()
        {
            if (_audioDeviceRoutingRepository.Usages != null)
            {
                // Keys that differ only in case collide after lowering and make ToDictionary
                // throw.
                return _audioDeviceRoutingRepository.Usages.ToDictionary(
                    x => x.Key.ToLowerInvariant(),
                    x => x.Value);
            }

            return new Dictionary<string, AppsRoutingUsage>();
        }

        public void ResetUsages()
        {
            _audioDeviceRoutingRepository.ResetUsages();
            _sonarDeviceUsagesSettingsRepository.Reset();
        }

        private static string VadUsageKeyToAnalyticsPropertiesString(string vadUsageKey)
        {
            // Puts an underscore before each upper-case letter except the first character, then
            // lowers everything. "ChatCapture" becomes "Chat_Capture" and then "chat_capture".
            // Consecutive capitals are split too, so "AB" gives "a_b".
            return string.Concat(vadUsageKey.Select((x, i) =>
                i > 0 && char.IsUpper(x) ? $"_{x}" : x.ToString())).ToLowerInvariant();
        }
    }
}
