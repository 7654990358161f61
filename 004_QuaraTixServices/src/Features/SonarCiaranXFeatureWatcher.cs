/*
 * Decides which of two features, SonarCiaranX or SonarCiaranX4, is in use from the channel count
 * of a routed device whose metadata lists SonarCiaran. It reads the Media route in Classic mode
 * and the Media and Game routes in Stream mode. Nothing is cached, so IsEnabled queries the
 * services on every call. On each relevant dependency change the handler picks at most one feature
 * and raises FeatureChanged for both, true only for the picked one. Modes other than Classic and
 * Stream read as disabled in IsEnabled but throw from the change handler.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Interfaces.Features;

namespace QuaraTix.Services.Features;

/// <summary>
/// Sonar Ciaran X Feature
///
/// This is a combination of the two Ciaran X features CiaranX and CiaranX4.
/// </summary>
/// <seealso cref="IFeatureWatcher" />
public class SonarCiaranXFeatureWatcher : IFeatureWatcher
{
    private readonly IAudioDevicesInformationService _audioDevicesInformationService;
    private readonly IDeviceMetadataService _deviceMetadataService;
    private readonly IClassicRedirectionService _classicRedirectionService;
    private readonly IStreamRedirectionService _streamRedirectionService;
    private readonly IRedirectionService _redirectionService;

    /// <summary>
    /// Initializes a new instance of the <see cref="SonarCiaranXFeatureWatcher"/> class
    /// </summary>
    public SonarCiaranXFeatureWatcher(
        IAudioDevicesInformationService audioDevicesInformationService,
        IDeviceMetadataService deviceMetadataService,
        IClassicRedirectionService classicRedirectionService,
        IStreamRedirectionService streamRedirectionService,
        IRedirectionService redirectionService)
    {
        _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
        _deviceMetadataService = deviceMetadataService ?? throw new ArgumentNullException(nameof(deviceMetadataService));
        _classicRedirectionService = classicRedirectionService ?? throw new ArgumentNullException(nameof(classicRedirectionService));
        _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
        _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));

        // Metadata changes, stream device changes and mode changes all re-evaluate; stream device
        // changes are not filtered by route.
        _deviceMetadataService.MetadataUpdated += OnDependencyChangedHandler;
        // Classic device changes are filtered to Media, the only classic route this watcher reads.
        _classicRedirectionService.DeviceChanged += (_, e) =>
        {
            if (e.Id == RedirectionId.Media)
            {
                OnDependencyChangedHandler(_, e);
            }
        };
        _streamRedirectionService.StreamDeviceChanged += OnDependencyChangedHandler;
        _redirectionService.ModeChanged += OnDependencyChangedHandler;
    }

    /// <inheritdoc />
    public event EventHandler<FeatureChangedEventArgs> FeatureChanged;

    /// <inheritdoc />
    public bool IsEnabled(Feature featureId)
    {
        if (_redirectionService.ModeId == ModeId.Classic)
        {
            // Only the Media route counts here: for example, a 6-channel Ciaran device there makes
            // SonarCiaranX4 true and SonarCiaranX false.
            var deviceFeature = GetClassicModeDeviceFeature();
            return deviceFeature is not null &&  featureId == deviceFeature;
        }

        if (_redirectionService.ModeId == ModeId.Stream)
        {
            // Media and Game are checked separately, so both features can be true at once, for
            // example with a 2-channel Ciaran device on Media and an 8-channel one on Game.
            var isCiaranXDeviceIsBeingUsed = GetStreamModeDeviceFeature(StreamRedirectionId.Media) is {} media && featureId == media;
            var isCiaranX4DeviceIsBeingUsed = GetStreamModeDeviceFeature(StreamRedirectionId.Game) is {} game && featureId == game;
            return isCiaranXDeviceIsBeingUsed || isCiaranX4DeviceIsBeingUsed;
        }

        return false;
    }

    /// <inheritdoc />
    public void SetIsEnabled(Feature featureId, bool isEnabled) => throw new NotImplementedException();

    /// <summary>
    /// Called when a dependency changed handler has triggered
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The e</param>
    private void OnDependencyChangedHandler(object sender, EventArgs e)
    {
        if (_redirectionService.ModeId == ModeId.Classic)
        {
            // Undefined stands for no Ciaran device on Media and makes both notifications report
            // disabled.
            Feature deviceFeature = GetClassicModeDeviceFeature() ?? Feature.Undefined;
            NotifyFeaturesChanged(deviceFeature);
        }
        else if (_redirectionService.ModeId == ModeId.Stream)
        {
            // The first variable holds the feature of the Media route and the second that of the
            // Game route. Either may be SonarCiaranX, SonarCiaranX4 or Undefined.
            Feature isCiaranXDeviceUsed = GetStreamModeDeviceFeature(StreamRedirectionId.Media) ?? Feature.Undefined;
            Feature isCiaranX4DeviceUsed = GetStreamModeDeviceFeature(StreamRedirectionId.Game) ?? Feature.Undefined;

            // X4 wins over X. With a 2-channel Ciaran device on Media and a 6-channel one on Game,
            // only SonarCiaranX4 is reported enabled, although IsEnabled(SonarCiaranX) returns
            // true.
            if (isCiaranXDeviceUsed == Feature.SonarCiaranX4 ||
                isCiaranX4DeviceUsed == Feature.SonarCiaranX4)
            {
                NotifyFeaturesChanged(Feature.SonarCiaranX4);
                return;
            }

            if (isCiaranXDeviceUsed == Feature.SonarCiaranX ||
               isCiaranX4DeviceUsed == Feature.SonarCiaranX)
            {
                NotifyFeaturesChanged(Feature.SonarCiaranX);
                return;
            }

            NotifyFeaturesChanged(Feature.Undefined);
        }
        else
        {
            // The exception is thrown inside the event handler, so it propagates into whichever
            // service raised the event.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Raises two events, SonarCiaranX first and then SonarCiaranX4, so subscribers get both states
    /// on each change even if neither flipped.
    /// </summary>
    private void NotifyFeaturesChanged(Feature feature)
    {
        NotifyFeatureChanged(Feature.SonarCiaranX, feature == Feature.SonarCiaranX);
        NotifyFeatureChanged(Feature.SonarCiaranX4, feature == Feature.SonarCiaranX4);
    }

    private Feature? GetClassicModeDeviceFeature()
    {
        var id = _classicRedirectionService.GetDeviceId(RedirectionId.Media);
        return GetIsCiaranFeature(id);
    }

    private Feature? GetStreamModeDeviceFeature(StreamRedirectionId id)
    {
        var deviceId = _streamRedirectionService.GetDeviceId(id);
        return GetIsCiaranFeature(deviceId);
    }

    /// <summary>
    /// Gets whether a Ciaran is assigned to the reference Id
    /// </summary>
    /// <returns></returns>
    private Feature? GetIsCiaranFeature(string deviceId)
    {
        try
        {
            // An id with no matching active audio device yields null, and so does any exception
            // from the lookups below.
            var audioDevice = _audioDevicesInformationService.GetActiveAudioDevice(deviceId);
            if (audioDevice is null) {
                return null;
            }

            // Metadata must list SonarCiaran; only then does the channel count pick X or X4.
            return _deviceMetadataService
                .GetFeaturesForDevice(deviceId)
                .Contains(Feature.SonarCiaran) ? GetCiaranDeviceFeature(audioDevice) : null;
        }
        catch (Exception)
        {
            /*
             * The underlying implementation might throw an exception if the redirection device is not installed.
             * This method is intentionally never flagged to be more precise and to avoid popping bugsnag
             * Because it is a must-have to work when user switch from classic to stream.
             */
            return null;
        }
    }

    /// <summary>
    /// Gets the feature.
    /// </summary>
    /// <param name="audioDevice">The audio device.</param>
    /// <returns></returns>
    private static Feature? GetCiaranDeviceFeature(AudioDevice audioDevice)
    {
        // Arms are tested in order: 6 or more channels map to X4, 2 to 5 map to X, and fewer than
        // 2 give null, which callers treat as no Ciaran device.
        return audioDevice.Channels switch
            {
                >= 6 => Feature.SonarCiaranX4,
                >= 2 => Feature.SonarCiaranX,
                _ => null
            };
    }

    /// <summary>
    /// Notifies the status of the feature changed.
    /// </summary>
    /// <param name="featureId">The feature id</param>
    /// <param name="isEnabled">The is enabled</param>
    private void NotifyFeatureChanged(Feature featureId, bool isEnabled)
    {
        FeatureChanged?.Invoke(
            this,
            new FeatureChangedEventArgs(
                featureId,
                isEnabled));
    }

    /// <inheritdoc />
    public FeatureData GetFeature(Feature featureId)
    {
        // Returns null for any feature other than the two this watcher reports.
        if (featureId != Feature.SonarCiaranX && featureId != Feature.SonarCiaranX4)
        {
            return null;
        }

        // IsEnabled here queries the services live instead of reading a cached value.
        return new FeatureData
        {
            Id = featureId,
            IsEnabled = IsEnabled(featureId),
            Data = GetData(featureId)
        };
    }

    /// <inheritdoc />
    public object GetData(Feature featureId) => null;
}
