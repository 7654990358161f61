/*
 * Tracks whether the microphone line-out feature is usable on the device bound to the
 * SteelseriesAudioDevice stream redirection, and exposes the matching engine device. The feature
 * is usable only when the mode is SteelSeriesGgEnhanced, the bound id is non-empty, the device is
 * active, and the engine reports support. Changes to the stream device, the mode, the device state
 * or the engine metadata each trigger a recomputation and a FeatureChanged event whose payload
 * comes from GetData. The feature cannot be switched by callers.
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

public class MicLineOutFeatureWatcher : IFeatureWatcher
{
    private readonly IEngineCommunicationService _engineCommunicationService;
    private readonly IStreamRedirectionService _streamRedirectionService;
    private readonly IRedirectionService _redirectionService;
    /// <summary>
    /// Consulted only in IsEnabled, to require that the bound device is active.
    /// </summary>
    private readonly IAudioDevicesInformationService _audioDevicesService;

    public MicLineOutFeatureWatcher(IEngineCommunicationService engineCommunicationService,
        IRedirectionService redirectionService,
        IStreamRedirectionService streamRedirectionService,
        IAudioDevicesInteropService audioDevicesInteropService,
        IAudioDevicesInformationService audioDevicesService)
    {
        // Needed only for subscribing to DeviceStateEvent, so it is validated here and not kept in
        // a field.
        ArgumentNullException.ThrowIfNull(audioDevicesInteropService);
        _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
        _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
        _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
        _audioDevicesService = audioDevicesService ?? throw new ArgumentNullException(nameof(audioDevicesService));

        // The same handler serves both events, because either one can change the bound device or
        // the mode that gates the feature.
        _streamRedirectionService.StreamDeviceChanged += OnDependencyChangedHandler;
        _redirectionService.ModeChanged += OnDependencyChangedHandler;
        audioDevicesInteropService.DeviceStateEvent += DeviceStateChangedEventHandler;

        _engineCommunicationService.EngineMmDevicesMetadataListUpdated += OnEngineMmDevicesMetadataListUpdated;
    }

    private void OnEngineMmDevicesMetadataListUpdated(object sender, EventArgs e)
    {
        // GetData returns object, and the as cast yields a null payload whenever no supporting
        // device is found.
        FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.MicrophoneLineOut, IsEnabled(Feature.MicrophoneLineOut),
            GetData(Feature.MicrophoneLineOut) as EngineDevice));
    }

    /// <summary>
    /// Handlers receive FeatureChangedEventArgs&lt;EngineDevice&gt; from every raise in this class,
    /// even though the event is typed with the base args.
    /// </summary>
    public event EventHandler<FeatureChangedEventArgs> FeatureChanged;

    public bool IsEnabled(Feature featureId)
    {
        bool isSupported = false;

        // Any mode other than SteelSeriesGgEnhanced short-circuits to false before the device or
        // the engine is queried.
        if (_redirectionService.ModeId == ModeId.SteelSeriesGgEnhanced)
        {
            string deviceId = _streamRedirectionService.GetDeviceId(StreamRedirection.StreamRedirectionId.SteelseriesAudioDevice);

            if (!string.IsNullOrEmpty(deviceId) && _audioDevicesService.GetActiveAudioDevice(deviceId) is not null)
            {
                // The caller's featureId goes to the engine as given, with no check that it is
                // MicrophoneLineOut.
                isSupported = _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, featureId, _redirectionService.ModeId);
            }
        }

        return isSupported;
    }

    public void SetIsEnabled(Feature featureId, bool isEnabled)
    {
        // Read-only watcher: the state is derived, so every call throws.
        throw new InvalidOperationException();
    }

    private void OnDependencyChangedHandler(object sender, EventArgs e)
    {
        FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.MicrophoneLineOut, IsEnabled(Feature.MicrophoneLineOut),
            GetData(Feature.MicrophoneLineOut) as EngineDevice));
    }

    private void DeviceStateChangedEventHandler(object sender, DeviceStateEventArgs e)
    {
        string steelseriesRenderDeviceId =
            _streamRedirectionService.GetDeviceId(StreamRedirection.StreamRedirectionId.SteelseriesAudioDevice);

        // If the user has setup the endpoint.
        if (!string.IsNullOrEmpty(steelseriesRenderDeviceId) && e.DeviceID == steelseriesRenderDeviceId)
        {
            bool isSupported = false;

            // Here the reported state replaces the active-device lookup used in IsEnabled. ACTIVE
            // asks the engine with whatever mode is current, with no SteelSeriesGgEnhanced check.
            // DISABLED, NOTPRESENT, UNPLUGGED and any other value all give false.
            switch (e.State)
            {
                case State.ACTIVE:
                    isSupported = _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(steelseriesRenderDeviceId, Feature.MicrophoneLineOut,
                        _redirectionService.ModeId);
                    break;

                case State.DISABLED:
                case State.NOTPRESENT:
                case State.UNPLUGGED:
                default:
                    isSupported = false;
                    break;
            }

            // Notify the watchers.
            FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.MicrophoneLineOut, isSupported,
                GetData(Feature.MicrophoneLineOut) as EngineDevice));
        }
    }

    public FeatureData GetFeature(Feature featureId)
    {
        // Any feature other than MicrophoneLineOut returns null instead of a FeatureData.
        return featureId switch
        {
            Feature.MicrophoneLineOut => new FeatureData { Id = featureId, IsEnabled = IsEnabled(featureId), Data = GetData(featureId) },

            _ => null,
        };
    }

    public object GetData(Feature featureId)
    {
        // This method depends only on the mode and the engine's support answer, not on the id
        // being non-empty or the device being active. As a result, it may return a device while
        // IsEnabled is false.
        if (featureId != Feature.MicrophoneLineOut || _redirectionService.ModeId != ModeId.SteelSeriesGgEnhanced)
        {
            return null;
        }

        string deviceId = _streamRedirectionService.GetDeviceId(StreamRedirection.StreamRedirectionId.SteelseriesAudioDevice);

        // Passing the constant is equivalent to passing the current mode, because the guard above
        // has already enforced it.
        if (_engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, Feature.MicrophoneLineOut, ModeId.SteelSeriesGgEnhanced))
        {
            return _engineCommunicationService.GetEngineDevice(deviceId);
        }

        return null;
    }
}
