/*
 * Tracks whether the SonarCiaran9 and SonarCiaran7 features are active, based on which audio
 * devices the current redirection mode routes to. A device counts when it is active and the engine
 * reports Feature.SonarCiaran for it; its channel count then picks the variant. Engine metadata
 * updates, Chat device changes, stream device changes and mode switches all re-evaluate the
 * devices. Each re-evaluation in classic or stream mode raises FeatureChanged once per variant, so
 * listeners get both states together. IsEnabled and GetFeature run the same device checks on
 * demand.
 */
using System;
using System.Linq;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Features.Events;
using QuaraTix.Services.Redirections;

namespace QuaraTix.Services.Features.Watchers;

public class SonarCiaranXFeatureWatcher : IFeatureWatcher
{
    private readonly IAudioDevicesInformationService _audioDevicesInformationService;

    private readonly IEngineCommunicationService _engineCommunicationService;

    private readonly IClassicRedirectionService _classicRedirectionService;

    private readonly IStreamRedirectionService _streamRedirectionService;

    private readonly IRedirectionService _redirectionService;

    public SonarCiaranXFeatureWatcher(IAudioDevicesInformationService audioDevicesInformationService,
        IEngineCommunicationService engineCommunicationService, IClassicRedirectionService classicRedirectionService,
        IStreamRedirectionService streamRedirectionService, IRedirectionService redirectionService)
    {
        _audioDevicesInformationService = audioDevicesInformationService
                                          ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
        _engineCommunicationService =
            engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
        _classicRedirectionService =
            classicRedirectionService ?? throw new ArgumentNullException(nameof(classicRedirectionService));
        _streamRedirectionService =
            streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
        _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));

        // Each of these changes can alter which device is routed or what it supports, so they all
        // funnel into the same re-evaluation.
        _engineCommunicationService.EngineMmDevicesMetadataListUpdated += OnDependencyChangedHandler;
        _classicRedirectionService.DeviceChanged += (sender, e) =>
        {
            // Classic mode reads only the Chat device, so changes to other classic redirections
            // are ignored.
            if (e.Id == RedirectionId.Chat)
            {
                OnDependencyChangedHandler(sender, e);
            }
        };
        _streamRedirectionService.StreamDeviceChanged += OnDependencyChangedHandler;
        _redirectionService.ModeChanged += OnDependencyChangedHandler;
    }

    /// <summary>
    /// Raised in pairs, SonarCiaran9 then SonarCiaran7, on every classic or stream re-evaluation,
    /// even when neither state changed.
    /// </summary>
    public event EventHandler<FeatureChangedEventArgs> FeatureChanged;

    /// <summary>
    /// Classic mode checks only the Communications device; stream mode is true if either the Game
    /// or ChatRender device maps to the requested feature, with 7.1 taking precedence over stereo.
    /// Any other mode reports false.
    /// </summary>
    public bool IsEnabled(Feature featureId)
    {
        if (_redirectionService.ModeId == ModeId.Classic)
        {
            Feature? classicModeDeviceFeature = GetClassicModeDeviceFeature();
            // True only if the Chat device resolves to exactly the requested variant.
            return classicModeDeviceFeature != null && featureId == classicModeDeviceFeature;
        }

        if (_redirectionService.ModeId == ModeId.Stream)
        {
            // Return true if the game or chatRender devices are configured with a supported ciaran device
            Feature? gameDeviceFeature = GetStreamModeDeviceFeature(StreamRedirectionId.Streaming);
            bool isGameDeviceSupportedCiaran = gameDeviceFeature != null && featureId == gameDeviceFeature;
            Feature? microphoneDeviceFeature =
                GetStreamModeDeviceFeature(StreamRedirectionId.Monitoring);
            bool isMicrophoneDeviceSupportedCiaran = microphoneDeviceFeature != null &&
                                                     featureId == microphoneDeviceFeature;
            // Example: Streaming resolves to SonarCiaran9 and Monitoring to SonarCiaran7. Asking
            // for SonarCiaran9 matches the Streaming device, but this flag is set, so the result
            // is false. Asking for SonarCiaran7 returns true.
            bool isStereoOverriddenBy7P1 = featureId == Feature.SonarCiaran9 &&
                                           (gameDeviceFeature == Feature.SonarCiaran7 ||
                                            microphoneDeviceFeature == Feature.SonarCiaran7);
            return (isGameDeviceSupportedCiaran || isMicrophoneDeviceSupportedCiaran) && !isStereoOverriddenBy7P1;
        }

        return false;
    }

    public void SetIsEnabled(Feature featureId, bool isEnabled)
    {
        throw new NotImplementedException();
    }

    private void OnDependencyChangedHandler(object sender, EventArgs e)
    {
        if (_redirectionService.ModeId == ModeId.Classic)
        {
            // Falling back to Unknown makes NotifyFeaturesChanged report both variants as
            // disabled.
            Feature classicDeviceFeature = GetClassicModeDeviceFeature() ?? Feature.Unknown;

            NotifyFeaturesChanged(classicDeviceFeature);
        }
        else if (_redirectionService.ModeId == ModeId.Stream)
        {
            Feature gameDeviceFeature = GetStreamModeDeviceFeature(StreamRedirectionId.Streaming) ?? Feature.Unknown;
            Feature chatRenderDeviceFeature =
                GetStreamModeDeviceFeature(StreamRedirectionId.Monitoring) ?? Feature.Unknown;
            // We cannot enable both Ciaran X at the same time, so we first check if the 7.1 device exist.
            if (gameDeviceFeature == Feature.SonarCiaran7 || chatRenderDeviceFeature == Feature.SonarCiaran7)
            {
                NotifyFeaturesChanged(Feature.SonarCiaran7);
            }
            else if (gameDeviceFeature == Feature.SonarCiaran9 || chatRenderDeviceFeature == Feature.SonarCiaran9)
            {
                NotifyFeaturesChanged(Feature.SonarCiaran9);
            }
            else
            {
                // Neither stream device qualifies, so both variants are reported as disabled.
                NotifyFeaturesChanged(Feature.Unknown);
            }
        }
        else
        {
            throw new NotImplementedException();
        }
    }

    private void NotifyFeaturesChanged(Feature feature)
    {
        // At most one variant is reported as enabled; Unknown, or any other value, disables both.
        NotifyFeatureChanged(Feature.SonarCiaran9, feature == Feature.SonarCiaran9);
        NotifyFeatureChanged(Feature.SonarCiaran7, feature == Feature.SonarCiaran7);
    }

    private Feature? GetClassicModeDeviceFeature()
    {
        // Classic mode evaluates only the device assigned to the Chat redirection.
        var deviceId = _classicRedirectionService.GetDeviceId(RedirectionId.Chat);
        return GetIsCiaranFeature(deviceId);
    }

    private Feature? GetStreamModeDeviceFeature(StreamRedirectionId id)
    {
        var deviceId = _streamRedirectionService.GetDeviceId(id);
        return GetIsCiaranFeature(deviceId);
    }

    private Feature? GetIsCiaranFeature(string deviceId)
    {
        // Any exception during lookup yields null, as does an inactive device or one whose engine
        // features lack SonarCiaran. Callers treat null as no qualifying device.
        try
        {
            // A null result means the id does not name an active device. Checking first means the
            // engine is not asked about such a device.
            AudioDevice device = _audioDevicesInformationService.GetActiveAudioDevice(deviceId);
            if (device == null)
            {
                return null;
            }

            IEnumerable<Feature> features = _engineCommunicationService.GetDeviceFeatures(deviceId);
            if (features.Contains(Feature.SonarCiaran))
            {
                return GetCiaranDeviceFeature(device);
            }
        }
        catch (Exception)
        {
            return null;
        }

        return null;
    }

    private static Feature? GetCiaranDeviceFeature(AudioDevice audioDevice)
    {
        // The channel count picks the variant: 6 or more channels give SonarCiaran7, 2 to 5 give
        // SonarCiaran9, and 0 or 1 give null even though the engine listed SonarCiaran.
        if (audioDevice.Channels >= 6)
        {
            return Feature.SonarCiaran7;
        }

        if (audioDevice.Channels >= 2)
        {
            return Feature.SonarCiaran9;
        }

        return null;
    }

    private void NotifyFeatureChanged(Feature featureId, bool isEnabled)
    {
        // With no subscribers, the notification is silently dropped.
        FeatureChanged?.Invoke(this, new FeatureChangedEventArgs(featureId, isEnabled));
    }

    public FeatureData GetFeature(Feature featureId)
    {
        // Only the two variants are served; any other feature id returns null instead of a
        // FeatureData.
        if (featureId != Feature.SonarCiaran9 && featureId != Feature.SonarCiaran7)
        {
            return null;
        }

        return new FeatureData
        {
            Id = featureId,
            IsEnabled = IsEnabled(featureId),
            Data = GetData(featureId)
        };
    }


    public object GetData(Feature featureId)
    {
        return null;
    }
}
