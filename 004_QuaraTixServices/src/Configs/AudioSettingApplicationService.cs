/*
 * Applies audio configurations to virtual audio devices and keeps them consistent with feature
 * flags. ApplyConfig is the central path: it loads the stored copy of a config by id as the old
 * state, converts both versions into typed device configs, adjusts the new one in
 * SetFeatureSettings according to enabled features, then hands it to the settings object
 * registered for that device. Startup initialization and the feature-change handler both go
 * through ApplyConfig, then write the config back through the repository. Some of them also
 * rewrite the form factor first. The parameterless MakeCiaran7Compliant and the SonarCiaran9
 * branch wrap repository writes in scopes that are committed with SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;
using QuaraTix.Services.Configs.AudioSettings;
using QuaraTix.Services.Configs.Repository;
using QuaraTix.Services.Features;
using QuaraTix.Services.Features.Events;

namespace QuaraTix.Services.Configs
{
    public class AudioSettingApplicationService : IAudioSettingApplicationService
    {
        private readonly IConfigRepository _configRepository;
        private readonly IFeatureService _featureService;
        private readonly ILogger _logger;
        /// <summary>
        /// One settings object per device, filled in the constructor. ApplyConfig indexes it
        /// directly, so a device with no registered settings throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<VirtualAudioDevice, IVadConfigSettings> _vadConfigSettings = new Dictionary<VirtualAudioDevice, IVadConfigSettings>();

        public AudioSettingApplicationService(
            IConfigRepository configRepository,
            IFeatureService featureService, 
            ILogger logger,
            IEnumerable<IVadConfigSettings> vadConfigSettings)
        {
            _configRepository = configRepository ?? throw new ArgumentNullException(nameof(configRepository));
            _featureService = featureService ?? throw new ArgumentNullException(nameof(featureService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            ArgumentNullException.ThrowIfNull(vadConfigSettings);

            // From here on, each feature change re-runs config application through
            // FeatureChangedEventHandler.
            _featureService.FeatureChanged += FeatureChangedEventHandler;

            foreach (var setting in vadConfigSettings)
            {
                // Add rejects a second settings object for the same device with ArgumentException,
                // so each device has exactly one applier.
                _vadConfigSettings.Add(setting.VirtualAudioDevice, setting);
            }
        }

        public void ApplyConfig(Config config)
        {
            ArgumentNullException.ThrowIfNull(config);

            // The repository copy with the same id is treated as the previous state, so the
            // noise-canceling transition can be detected against it.
            var repositoryConfig = _configRepository.GetConfig(config.Id);

            var oldVadConfig = GenericConfigToVadConfigConverter.Convert(repositoryConfig.VirtualAudioDevice, repositoryConfig.Data.ToString());
            var newVadConfig = GenericConfigToVadConfigConverter.Convert(config.VirtualAudioDevice, config.Data.ToString());

            // Feature rules mutate the converted new config before it is applied. ApplyConfig
            // itself does not persist anything; callers call SetConfig afterwards.
            SetFeatureSettings(config.VirtualAudioDevice, newVadConfig, oldVadConfig);

            _vadConfigSettings[config.VirtualAudioDevice].Apply(newVadConfig);
        }

        public void InitializeSelectedConfigsInAGS()
        {
            using var _ = _logger.TimeAnalysis();
            try
            {
                // A single try covers the whole loop, so an exception on one config is logged and
                // the remaining configs are skipped.
                var configs = _configRepository.GetSelectedConfigs();
                
                foreach(var config in configs)
                {
                    if (_virtualSurroundValidVADs.Contains(config.VirtualAudioDevice))
                    {
                        // Form factor is coerced before applying, so the applied and saved data
                        // already carry Headphones where required.
                        MakeCiaran7Compliant(config);
                    }
                    
                    ApplyConfig(config);
                    _configRepository.SetConfig(config);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to initialize selected configurations");
            }
        }

        private void FeatureChangedEventHandler(object? sender, FeatureChangedEventArgs e)
        {
            try
            {
                switch (e.FeatureId)
                {
                    // Only the ChatCapture config is reapplied, because echo canceling is the
                    // setting this feature gates.
                    case Models.Features.Feature.SonarCiaran:
                        // Have to apply the config character settings here! 
                        var vadConfig = _configRepository.GetSelectedConfig(VirtualAudioDevice.ChatCapture);
                        ApplyConfig(vadConfig);
                        break;
                    case Models.Features.Feature.SonarCiaran7:
                        MakeCiaran7Compliant();
                        break;
                    case Models.Features.Feature.SonarCiaran9:
                        // Each device gets its own scope and SaveChanges, so devices handled
                        // before a failure stay saved.
                        foreach (var vad in _virtualSurroundValidVADs)
                        {
                            using var scope = _configRepository.BeginScope();
                            var config = _configRepository.GetSelectedConfig(vad);
                            ApplyConfig(config);
                            _configRepository.SetConfig(config);
                            scope.SaveChanges();
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                // Handler exceptions are logged and not rethrown to the feature service's event
                // raiser.
                _logger.Error(exception, $"Failed to handle feature event {e}");
            }

        }

        private void SetFeatureSettings(VirtualAudioDevice vad, VadConfig newConfig, VadConfig oldConfig)
        {
            switch (vad)
            {
                case VirtualAudioDevice.Media:
                case VirtualAudioDevice.Game:
                case VirtualAudioDevice.Aux:
                    // Disable dolby based on feature service
                    (newConfig as BaseGameApoConfig).VirtualSurroundState &= !_featureService.IsEnabled(Models.Features.Feature.SonarCiaran9);
                    break;
                // This guarded case is tested before the plain ChatCapture case below. That later
                // case catches ChatCapture when noise canceling was not newly turned on, leaving
                // the config untouched.
                case VirtualAudioDevice.ChatCapture when HasNoiseCancelingBeenEnabled(newConfig as ChatCaptureConfig, oldConfig as ChatCaptureConfig):
                    // Restrict echo canceling based on feature service. 
                    // Only do this when noise canceling has newly been enabled! 
                    (newConfig as ChatCaptureConfig).AcousticEchoCancelingState &= _featureService.IsEnabled(Models.Features.Feature.SonarCiaran);
                    break;
                case VirtualAudioDevice.ChatRender:
                case VirtualAudioDevice.ChatCapture:
                    break;
                default:
                    _logger.Error($"Failed to initialize config; Unknown type {vad}");
                    // Any device outside the listed cases is logged and rejected, which aborts
                    // ApplyConfig before Apply runs.
                    throw new InvalidOperationException($"Failed to initialize config; Unknown type {vad}");
            }
        }

        private void MakeCiaran7Compliant()
        {
            // If disabling then we do not want to remove the form factor from the data, just return. This has implications on USB headsets. 
            if (!_featureService.IsEnabled(Models.Features.Feature.SonarCiaran7))
            {
                return;
            }

            try
            {
                // One scope spans all devices; SaveChanges is reached only after every device has
                // been converted, applied and stored.
                using var _ = _configRepository.BeginScope();

                foreach (var vad in _virtualSurroundValidVADs)
                {
                    var config = _configRepository.GetSelectedConfig(vad);
                    MakeCiaran7Compliant(config);
                    ApplyConfig(config);
                    _configRepository.SetConfig(config);
                }

                _.SaveChanges();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to apply ciaran7 to configuration.");
            }
        }

        private void MakeCiaran7Compliant(Config config)
        {
            // If disabling then we do not want to remove the form factor from the data, just return. This has implications on USB headsets.
            if (!_featureService.IsEnabled(Models.Features.Feature.SonarCiaran7))
            {
                return;
            }

            var json = GenericConfigToVadConfigConverter.Convert(config.VirtualAudioDevice, config.Data.ToString());

            // Only configs with surround on and a non-Headphones form factor are rewritten. Others
            // keep their Data as is, so nothing changes when surround is off.
            if (json.FormFactor != FormFactor.Headphones && json.VirtualSurroundState)
            {
                json.FormFactor = FormFactor.Headphones;
                // Data is replaced with the serialized typed config, so the caller's Config object
                // now carries the new form factor.
                config.Data = JObject.FromObject(json);
            }
        }

        private static bool HasNoiseCancelingBeenEnabled(ChatCaptureConfig newConfig, ChatCaptureConfig oldConfig)
            => newConfig.NoiseCancelingState.IsEnabled && !oldConfig.NoiseCancelingState.IsEnabled;

        /// <summary>
        /// All VirtualAudioDevice values except the two chat devices. The query is lazy and is
        /// re-evaluated on each enumeration.
        /// </summary>
        private static readonly IEnumerable<VirtualAudioDevice> _virtualSurroundValidVADs
            = Enum.GetValues(typeof(VirtualAudioDevice))
                .Cast<VirtualAudioDevice>()
                .Where(vad => vad != VirtualAudioDevice.ChatCapture && vad != VirtualAudioDevice.ChatRender);
    }
}
