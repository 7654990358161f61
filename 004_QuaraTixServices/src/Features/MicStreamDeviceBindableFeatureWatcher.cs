/*
 * Decides whether the stream-device-bindable microphone feature applies to the device bound to the
 * SteelseriesAudioDevice stream redirection, and provides the engine device for it. The feature
 * applies only when all of these hold: the mode is SteelSeriesGgEnhanced, the bound id is
 * non-empty, the device is active, and the engine reports support. The subscriptions made in the
 * constructor route stream-device, mode, device-state and engine-metadata changes to handlers that
 * raise FeatureChanged with fresh state and GetData's device. Callers can read the feature but not
 * set it.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models;
using QuaraTix.Models.AudioDeviceMetadata;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Interfaces.Features;

namespace QuaraTix.Services.Features;

public class MicStreamDeviceBindableFeatureWatcher : IFeatureWatcher
{
    private readonly IEngineCommunicationService _engineCommunicationService;
    private readonly IStreamRedirectionService _streamRedirectionService;
    private readonly IRedirectionService _redirectionService;
    /// <summary>
    /// Only IsEnabled uses this, as the active-device check.
    /// </summary>
    private readonly IAudioDevicesInformationService _audioDevicesService;

    public MicStreamDeviceBindableFeatureWatcher(IEngineCommunicationService engineCommunicationService,
        IRedirectionService redirectionService,
        IStreamRedirectionService streamRedirectionService,
        IAudioDevicesInteropService audioDevicesInteropService,
        IAudioDevicesInformationService audioDevicesService)
    {
        // This service is used only to attach the DeviceStateEvent handler, so it is null-checked
        // here and never stored.
        ArgumentNullException.ThrowIfNull(audioDevicesInteropService);
        _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
        _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
        _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
        _audioDevicesService = audioDevicesService ?? throw new ArgumentNullException(nameof(audioDevicesService));

        // Stream-device and mode changes both feed one handler, since either can change whether
        // the feature applies.
        _streamRedirectionService.StreamDeviceChanged += OnDependencyChangedHandler;
        _redirectionService.ModeChanged += OnDependencyChangedHandler;
        audioDevicesInteropService.DeviceStateEvent += DeviceStateChangedEventHandler;

        _engineCommunicationService.EngineMmDevicesMetadataListUpdated += OnEngineMmDevicesMetadataListUpdated;
    }

    private void OnEngineMmDevicesMetadataListUpdated(object sender, EventArgs e)
    {
        // A fresh EngineDevice payload is computed on each metadata update. The payload is null
        // when GetData finds no supporting device.
        FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.MicrophoneStreamDeviceBindable, IsEnabled(Feature.MicrophoneStreamDeviceBindable),
            GetData(Feature.MicrophoneStreamDeviceBindable) as EngineDevice));
    }

    /// <summary>
    /// The event is typed with the base args, though this class always raises it with
    /// FeatureChangedEventArgs&lt;EngineDevice&gt;.
    /// </summary>
    public event EventHandler<FeatureChangedEventArgs> FeatureChanged;

    public bool IsEnabled(Feature featureId)
    {
        bool isSupported = false;

        // When the mode is not SteelSeriesGgEnhanced, the result stays false and no further
        // lookups happen.
        if (_redirectionService.ModeId == ModeId.SteelSeriesGgEnhanced)
        {
            string deviceId = _streamRedirectionService.GetDeviceId(StreamRedirection.StreamRedirectionId.SteelseriesAudioDevice);

            if (!string.IsNullOrEmpty(deviceId) && _audioDevicesService.GetActiveAudioDevice(deviceId) is not null)
            {
                // featureId is forwarded unchanged, so the engine answers for whichever feature
                // the caller names.
                isSupported = _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, featureId, _redirectionService.ModeId);
            }
        }

        return isSupported;
    }

    public void SetIsEnabled(Feature featureId, bool isEnabled)
    {
        // The feature's state is computed from mode and device, not stored, so setting it always
        // throws.
        throw new InvalidOperationException();
    }

    private void OnDependencyChangedHandler(object sender, EventArgs e)
    {
        FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.MicrophoneStreamDeviceBindable, IsEnabled(Feature.MicrophoneStreamDeviceBindable),
            GetData(Feature.MicrophoneStreamDeviceBindable) as EngineDevice));
    }

    private void DeviceStateChangedEventHandler(object sender, DeviceStateEventArgs e)
    {
        string steelseriesRenderDeviceId =
            _streamRedirectionService.GetDeviceId(StreamRedirection.StreamRedirectionId.SteelseriesAudioDevice);

        // If the user has setup the endpoint.
        if (!string.IsNullOrEmpty(steelseriesRenderDeviceId) && e.DeviceID == steelseriesRenderDeviceId)
        {
            bool isSupported = false;

            // The state carried by the event replaces the active-device lookup from IsEnabled.
            // Only ACTIVE queries the engine, using the current mode without requiring
            // SteelSeriesGgEnhanced. All other states fall to false, including values not listed.
            switch (e.State)
            {
                case State.ACTIVE:
                    isSupported = _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(steelseriesRenderDeviceId,
                        Feature.MicrophoneStreamDeviceBindable, _redirectionService.ModeId);
                    break;

                case State.DISABLED:
                case State.NOTPRESENT:
                case State.UNPLUGGED:
                default:
                    isSupported = false;
                    break;
            }

            // Notify the watchers.
            FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.MicrophoneStreamDeviceBindable, isSupported,
                GetData(Feature.MicrophoneStreamDeviceBindable) as EngineDevice));
        }
    }

    public FeatureData GetFeature(Feature featureId)
    {
        // Returns null for any id other than MicrophoneStreamDeviceBindable. For that id,
        // IsEnabled and GetData are each evaluated separately.
        return featureId switch
        {
            Feature.MicrophoneStreamDeviceBindable => new FeatureData { Id = featureId, IsEnabled = IsEnabled(featureId), Data = GetData(featureId) },

            _ => null,
        };
    }

    public object GetData(Feature featureId)
    {
        // After this guard only the engine's support answer matters. There is no empty-id or
        // active-device check, so the device can be returned while IsEnabled reports false.
        if (featureId != Feature.MicrophoneStreamDeviceBindable || _redirectionService.ModeId != ModeId.SteelSeriesGgEnhanced)
        {
            return null;
        }

        string deviceId = _streamRedirectionService.GetDeviceId(StreamRedirection.StreamRedirectionId.SteelseriesAudioDevice);

        // The constant mode matches the current one, because the guard above has already required
        // it.
        if (_engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, Feature.MicrophoneStreamDeviceBindable, ModeId.SteelSeriesGgEnhanced))
        {
            return _engineCommunicationService.GetEngineDevice(deviceId);
        }

        return null;
    }
}
