/*
 * Decides the headphone-out feature from the device that the stream redirection assigns to
 * Monitoring. The feature is enabled only in Stream mode, when that device id is non-empty and the
 * device is active per the audio devices information service. The engine must also report support
 * for the feature in the current mode. GetData returns the engine device for that id when it is
 * supported in Stream mode. Stream device changes, mode changes and engine metadata updates
 * recompute both values and raise FeatureChanged with generic args carrying the engine device.
 * Device state events do so only for the monitoring device.
 */
using System;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioDeviceMetadata;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Features.Events;
using QuaraTix.Services.Redirections;

namespace QuaraTix.Services.Features.Watchers;

public class MicHeadphoneOutFeatureWatcher : IFeatureWatcher
{
    public MicHeadphoneOutFeatureWatcher(
        IEngineCommunicationService engineCommunicationService,
        IRedirectionService redirectionService,
        IStreamRedirectionService streamRedirectionService,
        IAudioDevicesInteropService audioDevicesInteropService,
        IAudioDevicesInformationService audioDevicesService)
    {
        // The interop service is only needed here to subscribe, so it is checked but not kept in a
        // field.
        ArgumentNullException.ThrowIfNull(audioDevicesInteropService);

        _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
        _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
        _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
        _audioDevicesService = audioDevicesService ?? throw new ArgumentNullException(nameof(audioDevicesService));
        // Both events share one handler because their arguments are ignored and the whole state is
        // recomputed.
        _streamRedirectionService.StreamDeviceChanged += OnDependencyChangedHandler;
        _redirectionService.ModeChanged += OnDependencyChangedHandler;

        audioDevicesInteropService.DeviceStateEvent += DeviceStateChangedEventHandler;
        _engineCommunicationService.EngineMmDevicesMetadataListUpdated += OnEngineMmDevicesMetadataListUpdated;
    }

    private void OnEngineMmDevicesMetadataListUpdated(object? sender, EventArgs e)
    {
        FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice?>(
            Feature.HeadphoneOut,
            IsEnabled(Feature.HeadphoneOut),
            GetData(Feature.HeadphoneOut) as EngineDevice));
    }


    private readonly IEngineCommunicationService _engineCommunicationService;
    private readonly IStreamRedirectionService _streamRedirectionService;
    private readonly IRedirectionService _redirectionService;
    private readonly IAudioDevicesInformationService _audioDevicesService;

    public event EventHandler<FeatureChangedEventArgs>? FeatureChanged;

    public bool IsEnabled(Feature featureId)
    {
        // Starts false, so any mode other than Stream, an empty monitoring id or a device that is
        // not active gives false.
        bool res = false;

        if (_redirectionService.ModeId == Models.Modes.ModeId.Stream)
        {
            // featureId is passed on to the engine support check rather than compared, so the
            // answer depends on which feature the caller asks about.
            string deviceId = _streamRedirectionService.GetDeviceId(Models.Redirection.StreamRedirectionId.Monitoring);

            if (!string.IsNullOrEmpty(deviceId) && _audioDevicesService.GetActiveAudioDevice(deviceId) != null)
            {
                res = _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, featureId, _redirectionService.ModeId);
            }
        }

        return res;
    }

    /// <summary>
    /// The state is derived from routing and devices, so setting it is rejected.
    /// </summary>
    public void SetIsEnabled(Feature featureId, bool isEnabled) => throw new InvalidOperationException();

    private void OnDependencyChangedHandler(object? sender, EventArgs e) => FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice?>(
        Feature.HeadphoneOut,
        IsEnabled(Feature.HeadphoneOut),
        GetData(Feature.HeadphoneOut) as EngineDevice));

    private void DeviceStateChangedEventHandler(object? sender, DeviceStateEventArgs e)
    {
        string deviceId = _streamRedirectionService.GetDeviceId(Models.Redirection.StreamRedirectionId.Monitoring);

        // Events for other devices are ignored, as is any event while no monitoring device is set.
        if (!string.IsNullOrEmpty(deviceId) && e.DeviceID == deviceId)
        {
            // The event's own state is used instead of querying the device service: Active defers
            // to the engine support check in the current mode, and every other state gives false.
            var isEnabled = e.State switch
            {
                State.Active => _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, Feature.HeadphoneOut, _redirectionService.ModeId),
                State.Unplugged or State.Notpresent or State.Disabled => false,
                _ => false
            };

            FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice?>(
                Feature.HeadphoneOut,
                isEnabled,
                GetData(Feature.HeadphoneOut) as EngineDevice));
        }
    }

    public FeatureData? GetFeature(Feature featureId)
    {
        if (featureId != Feature.HeadphoneOut)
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

    public object? GetData(Feature featureId)
    {
        // Outside Stream mode there is no data, matching IsEnabled, which is false there.
        if (featureId != Feature.HeadphoneOut || _redirectionService.ModeId != Models.Modes.ModeId.Stream)
        {
            return null;
        }

        string deviceId = _streamRedirectionService.GetDeviceId(Models.Redirection.StreamRedirectionId.Monitoring);

        // Support alone decides here and the device's active state is not checked, so data can be
        // present while IsEnabled is false.
        if (_engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, Feature.HeadphoneOut, Models.Modes.ModeId.Stream))
        {
            return _engineCommunicationService.GetEngineDevice(deviceId);
        }

        return null;
    }
}
