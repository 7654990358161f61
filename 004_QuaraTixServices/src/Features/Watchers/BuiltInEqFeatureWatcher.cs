/*
 * Works out whether the built-in EQ feature is on and which engine devices provide it, and pushes
 * a fresh answer whenever routing, mode, engine metadata or device state changes.
 * GetFeatureRedirectionIds is the shared core. It picks the classic routing list in Classic mode
 * and the stream list otherwise, and removes duplicate device ids. It then keeps the ids that the
 * engine reports as supporting the feature in the current mode and whose audio device is Active.
 * IsEnabled is true when that filtered sequence has any element, and GetData maps it to
 * EngineDevice objects. Every handler raises FeatureChanged with generic args carrying that device
 * list, so listeners get state and data together.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Logging;
using QuaraTix.Models.AudioDeviceMetadata;
using QuaraTix.Models.Features;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Features.Events;
using QuaraTix.Services.Redirections;
using EngineMode = QuaraTix.Models.Modes.ModeId;

namespace QuaraTix.Services.Features.Watchers;

public class BuiltInEqFeatureWatcher : IFeatureWatcher
{
    private readonly IEngineCommunicationService _engineCommunicationService;
    private readonly IClassicRedirectionService _classicRedirectionService;
    private readonly IStreamRedirectionService _streamRedirectionService;
    private readonly IRedirectionService _redirectionService;
    private readonly IAudioDevicesInteropService _audioDevicesInteropService;
    private readonly ILogger _logger;

    public BuiltInEqFeatureWatcher(
        IEngineCommunicationService engineCommunicationService,
        IClassicRedirectionService classicRedirectionService,
        IStreamRedirectionService streamRedirectionService,
        IRedirectionService redirectionService,
        IAudioDevicesInteropService audioDevicesInteropService,
        ILogger logger)
    {
        _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
        _classicRedirectionService = classicRedirectionService ?? throw new ArgumentNullException(nameof(classicRedirectionService));
        _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
        _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _audioDevicesInteropService = audioDevicesInteropService ?? throw new ArgumentNullException(nameof(audioDevicesInteropService));

        // Routing changes are filtered by mode in their handlers: classic changes count only in
        // Classic mode and stream changes only in Stream mode.
        _classicRedirectionService.DeviceChanged += OnClassicDeviceChanged;
        _streamRedirectionService.StreamDeviceChanged += OnStreamDeviceChanged;
        // A mode switch changes which routing list is read, so the result is recomputed and raised
        // without any filtering.
        _redirectionService.ModeChanged += (_, e) => FeatureChanged(
                    this,
                    new FeatureChangedEventArgs<IEnumerable<EngineDevice>>(
                        Feature.BuiltInEq,
                        IsEnabled(Feature.BuiltInEq),
                        GetData(Feature.BuiltInEq) as IEnumerable<EngineDevice>));

        // The engine's device metadata decides feature support, so an update to it can flip the
        // result and is always re-raised.
        _engineCommunicationService.EngineMmDevicesMetadataListUpdated += (_, _) => FeatureChanged(
            this,
            new FeatureChangedEventArgs<IEnumerable<EngineDevice>>(
                Feature.BuiltInEq,
                IsEnabled(Feature.BuiltInEq),
                GetData(Feature.BuiltInEq) as IEnumerable<EngineDevice>));

        _audioDevicesInteropService.DeviceStateEvent += OnDeviceStateChanged;
    }

    public event EventHandler<FeatureChangedEventArgs>? FeatureChanged;

    public FeatureData? GetFeature(Feature featureId)
    {
        if (featureId != Feature.BuiltInEq)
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

    public bool IsEnabled(Feature featureId)
    {
        if (featureId != Feature.BuiltInEq)
        {
            return false;
        }

        // Any() stops at the first supported, active device; with no routed devices the feature is
        // off.
        return GetFeatureRedirectionIds().Any();
    }

    /// <summary>
    /// Enablement is derived only from routing and device state, so it cannot be set here.
    /// </summary>
    public void SetIsEnabled(Feature featureId, bool isEnabled) => throw new NotImplementedException();

    public object? GetData(Feature featureId)
    {
        if (featureId != Feature.BuiltInEq)
        {
            return null;
        }

        // A new list is built on each call; FeatureWatcherCompound compares data by reference, so
        // each raise from this watcher counts as a data change there.
        List<EngineDevice> devices = [];

        foreach (string currentDeviceId in GetFeatureRedirectionIds())
        {
            // GetFeatureRedirectionIds is lazy, so the support and state checks run again during
            // this loop, separately from any earlier IsEnabled call.
            devices.Add(_engineCommunicationService.GetEngineDevice(currentDeviceId));
        }

        return devices;
    }

    private void OnStreamDeviceChanged(object? sender, Models.Events.Redirections.StreamRedirectionDeviceChangedEventArgs e)
    {
        if (_redirectionService.ModeId != EngineMode.Stream)
        {
            return;
        }

        FeatureChanged(
            this,
            new FeatureChangedEventArgs<IEnumerable<EngineDevice>>(
                Feature.BuiltInEq,
                IsEnabled(Feature.BuiltInEq),
                GetData(Feature.BuiltInEq) as IEnumerable<EngineDevice>));
    }

    private void OnClassicDeviceChanged(object? sender, Models.Events.Redirections.ClassicRedirectionDeviceChangedEventArgs e)
    {
        // Exceptions are logged here rather than passed back to the classic redirection service
        // that raised the event.
        try
        {
            if (_redirectionService.ModeId != EngineMode.Classic)
            {
                return;
            }

            FeatureChanged(
                this,
                new FeatureChangedEventArgs<IEnumerable<EngineDevice>>(
                    Feature.BuiltInEq,
                    IsEnabled(Feature.BuiltInEq),
                    GetData(Feature.BuiltInEq) as IEnumerable<EngineDevice>));
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "uncatched error in OnClassicDeviceChanged");
        }
    }

    private void OnDeviceStateChanged(object? sender, DeviceStateEventArgs e)
    {
        // The routing list of the current mode is checked: classic devices in Classic mode,
        // stream-routed devices otherwise.
        IEnumerable<string> routedDeviceIds = _redirectionService.ModeId == EngineMode.Classic ?
            _classicRedirectionService.ClassicRedirections.Select(a => a.DeviceId!).Distinct() :
            _streamRedirectionService.StreamRedirections.Select(a => a.DeviceId!).Distinct();

        // Only devices that take part in the current routing can change the result, so other devices
        // raise nothing.
        if (!routedDeviceIds.Contains(e.DeviceID))
        {
            return;
        }

        FeatureChanged(
            this,
            new FeatureChangedEventArgs<IEnumerable<EngineDevice>>(
                Feature.BuiltInEq,
                IsEnabled(Feature.BuiltInEq),
                GetData(Feature.BuiltInEq) as IEnumerable<EngineDevice>));
    }

    private IEnumerable<string> GetFeatureRedirectionIds()
    {
        // Example: in Classic mode with redirections on devices A, A and B, Distinct yields A and
        // B, so each device is checked once. The ! on DeviceId only silences the nullable warning.
        IEnumerable<string> deviceIds = _redirectionService.ModeId == EngineMode.Classic ?
            _classicRedirectionService.ClassicRedirections.Select(a => a.DeviceId!).Distinct() :
            _streamRedirectionService.StreamRedirections.Select(a => a.DeviceId!).Distinct();

        // Where is deferred, so nothing is queried until the caller enumerates, and each
        // enumeration asks the engine and the device service again.
        IEnumerable<string> supportedDeviceIds = deviceIds.Where(id =>
        {
            if (!_engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(id, Feature.BuiltInEq, _redirectionService.ModeId))
            {
                return false;
            }

            // A device the interop service does not know gives null through ?., which compares
            // unequal to Active and drops the id.
            return _audioDevicesInteropService.GetAudioDevice(id)?.State == QuaraTix.Models.AudioSettings.State.Active;
        });

        return supportedDeviceIds;
    }
}
