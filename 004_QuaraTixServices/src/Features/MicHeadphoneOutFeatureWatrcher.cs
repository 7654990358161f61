/*
 * Reports whether the microphone headphone-out feature is available on the device bound to the
 * SteelseriesAudioDevice stream redirection, and which engine device backs it. The feature counts
 * as available only when four things hold: the redirection mode is SteelSeriesGgEnhanced, the
 * bound device id is non-empty, that device is active, and the engine confirms support. The
 * constructor subscribes to stream-device, mode, device-state and engine-metadata events. Each
 * handler recomputes the state and raises FeatureChanged with an EngineDevice payload taken from
 * GetData. The feature is read-only, so SetIsEnabled always throws.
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

public class MicHeadphoneOutFeatureWatrcher : IFeatureWatcher
{
    private readonly IEngineCommunicationService _engineCommunicationService;
    private readonly IStreamRedirectionService _streamRedirectionService;
    private readonly IRedirectionService _redirectionService;
    /// <summary>
    /// Used only by IsEnabled, to confirm that the bound device is currently active.
    /// </summary>
    private readonly IAudioDevicesInformationService _audioDevicesService;

    public MicHeadphoneOutFeatureWatrcher(IEngineCommunicationService engineCommunicationService,
        IRedirectionService redirectionService,
        IStreamRedirectionService streamRedirectionService,
        IAudioDevicesInteropService audioDevicesInteropService,
        IAudioDevicesInformationService audioDevicesService)
    {
        // The interop service is checked but not stored, because it is needed only for the
        // DeviceStateEvent subscription below.
        ArgumentNullException.ThrowIfNull(audioDevicesInteropService);
        _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
        _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
        _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
        _audioDevicesService = audioDevicesService ?? throw new ArgumentNullException(nameof(audioDevicesService));

        // A stream-device change can alter the bound device and a mode change can alter the mode
        // gate, so both share one handler that recomputes the whole state.
        _streamRedirectionService.StreamDeviceChanged += OnDependencyChangedHandler;
        _redirectionService.ModeChanged += OnDependencyChangedHandler;
        audioDevicesInteropService.DeviceStateEvent += DeviceStateChangedEventHandler;

        _engineCommunicationService.EngineMmDevicesMetadataListUpdated += OnEngineMmDevicesMetadataListUpdated;
    }

    private void OnEngineMmDevicesMetadataListUpdated(object sender, EventArgs e)
    {
        // The as cast turns a null result from GetData into a null payload instead of throwing.
        FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.MicrophoneHeadphoneOut, IsEnabled(Feature.MicrophoneHeadphoneOut),
            GetData(Feature.MicrophoneHeadphoneOut) as EngineDevice));
    }

    /// <summary>
    /// Declared with the base args type, but every raise in this class passes a
    /// FeatureChangedEventArgs&lt;EngineDevice&gt;.
    /// </summary>
    public event EventHandler<FeatureChangedEventArgs> FeatureChanged;

    public bool IsEnabled(Feature featureId)
    {
        bool isSupported = false;

        // Outside SteelSeriesGgEnhanced mode the result is false at once, and neither the device
        // id nor the engine is queried.
        if (_redirectionService.ModeId == ModeId.SteelSeriesGgEnhanced)
        {
            string deviceId = _streamRedirectionService.GetDeviceId(StreamRedirection.StreamRedirectionId.SteelseriesAudioDevice);

            if (!string.IsNullOrEmpty(deviceId) && _audioDevicesService.GetActiveAudioDevice(deviceId) is not null)
            {
                // featureId is passed through unchecked, so asking about a different feature makes
                // the engine answer for that feature.
                isSupported = _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, featureId, _redirectionService.ModeId);
            }
        }

        return isSupported;
    }

    public void SetIsEnabled(Feature featureId, bool isEnabled)
    {
        // Availability follows from device and mode state, so there is nothing to toggle and every
        // call throws.
        throw new InvalidOperationException();
    }

    private void OnDependencyChangedHandler(object sender, EventArgs e)
    {
        FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.MicrophoneHeadphoneOut, IsEnabled(Feature.MicrophoneHeadphoneOut),
            GetData(Feature.MicrophoneHeadphoneOut) as EngineDevice));
    }

    private void DeviceStateChangedEventHandler(object sender, DeviceStateEventArgs e)
    {
        string steelseriesRenderDeviceId =
            _streamRedirectionService.GetDeviceId(StreamRedirection.StreamRedirectionId.SteelseriesAudioDevice);

        // If the user has setup the endpoint.
        if (!string.IsNullOrEmpty(steelseriesRenderDeviceId) && e.DeviceID == steelseriesRenderDeviceId)
        {
            bool isSupported = false;

            // The event's own state stands in for the active-device lookup that IsEnabled uses.
            // Only ACTIVE consults the engine, and it passes the current mode, which this path
            // does not require to be SteelSeriesGgEnhanced. Every other state, including unlisted
            // ones caught by default, yields false.
            switch (e.State)
            {
                case State.ACTIVE:
                    isSupported = _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(steelseriesRenderDeviceId,
                        Feature.MicrophoneHeadphoneOut, _redirectionService.ModeId);
                    break;

                case State.DISABLED:
                case State.NOTPRESENT:
                case State.UNPLUGGED:
                default:
                    isSupported = false;
                    break;
            }

            // Notify the watchers.
            FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.MicrophoneHeadphoneOut, isSupported,
                GetData(Feature.MicrophoneHeadphoneOut) as EngineDevice));
        }
    }

    public FeatureData GetFeature(Feature featureId)
    {
        // Only this watcher's feature produces data, and any other id returns null, so callers
        // must handle a null FeatureData.
        return featureId switch
        {
            Feature.MicrophoneHeadphoneOut => new FeatureData { Id = featureId, IsEnabled = IsEnabled(featureId), Data = GetData(featureId) },

            _ => null,
        };
    }

    public object GetData(Feature featureId)
    {
        // Unlike IsEnabled, this skips the empty-id and active-device checks and relies on the
        // engine's support answer alone. It can therefore return a device while IsEnabled reports
        // false, for example when the bound device is not active but the engine still reports
        // support.
        if (featureId != Feature.MicrophoneHeadphoneOut || _redirectionService.ModeId != ModeId.SteelSeriesGgEnhanced)
        {
            return null;
        }

        string deviceId = _streamRedirectionService.GetDeviceId(StreamRedirection.StreamRedirectionId.SteelseriesAudioDevice);

        // The mode is passed as a constant, which equals the current mode because of the guard
        // above.
        if (_engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, Feature.MicrophoneHeadphoneOut, ModeId.SteelSeriesGgEnhanced))
        {
            return _engineCommunicationService.GetEngineDevice(deviceId);
        }

        return null;
    }
}
