/*
 * Tracks whether the SonarCiaran feature is active, meaning that some device routed in the current
 * redirection mode lists SonarCiaran among its metadata features. The result is cached in
 * _isEnabled. It is computed in the constructor and recomputed when device metadata or the mode
 * changes, or when a device changes in the current mode, and each recomputation raises
 * FeatureChanged with the new value. IsEnabled(Feature) and GetFeature read that cache. Classic
 * mode checks every classic redirection id and Stream mode every stream id except Chat; any other
 * mode makes the recomputation throw.
 */
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Interfaces.Features;

namespace QuaraTix.Services.Features;

/// <summary>
/// Sonar Ciaran Feature
/// </summary>
/// <seealso cref="IFeatureWatcher" />
public class SonarCiaranFeatureWatcher : IFeatureWatcher
{
    private readonly IClassicRedirectionService _classicRedirectionService;
    private readonly IDeviceMetadataService _deviceMetadataService;
    private readonly IStreamRedirectionService _streamRedirectionService;
    private readonly IRedirectionService _redirectionService;
    /// <summary>
    /// Written only by the constructor and the three change handlers, so reads never query the
    /// services.
    /// </summary>
    private bool _isEnabled;

    /// <summary>
    /// The stream room ids
    /// Excludes Chat
    /// </summary>
    private static readonly IEnumerable<StreamRedirectionId> _ciaranStreamIds = Enum.GetValues(typeof(StreamRedirectionId))
        .Cast<StreamRedirectionId>()
        .Where(id => id != StreamRedirectionId.Chat);

    /// <summary>
    /// Handlers are attached before the initial evaluation. Construction throws
    /// NotImplementedException if the mode is then neither Classic nor Stream.
    /// </summary>
    public SonarCiaranFeatureWatcher(
        IDeviceMetadataService audioDeviceMetadataService,
        IRedirectionService redirectionService,
        IClassicRedirectionService classicRedirectionService,
        IStreamRedirectionService streamRedirectionService)
    {
        _deviceMetadataService = audioDeviceMetadataService ?? throw new ArgumentNullException(nameof(audioDeviceMetadataService));
        _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
        _classicRedirectionService = classicRedirectionService ?? throw new ArgumentNullException(nameof(classicRedirectionService));
        _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));

        // Metadata and mode changes can alter the result in either mode, so they re-evaluate
        // through the mode-aware IsEnabled().
        _deviceMetadataService.MetadataUpdated += OnDependencyChangedHandler;
        // Device changes are mode-specific, and each of these handlers ignores changes from the
        // mode that is not active.
        _classicRedirectionService.DeviceChanged += OnClassicRedirectionDeviceChangeHandler;
        _streamRedirectionService.StreamDeviceChanged += OnStreamRedirectionDeviceChangeHandler;
        _redirectionService.ModeChanged += OnDependencyChangedHandler;

        _isEnabled = IsEnabled();
    }

    /// <inheritdoc />
    public event EventHandler<FeatureChangedEventArgs> FeatureChanged;

    /// <inheritdoc />
    public bool IsEnabled(Feature featureId) => featureId == Feature.SonarCiaran && _isEnabled;

    /// <inheritdoc />
    public void SetIsEnabled(Feature featureId, bool isEnabled) => throw new NotImplementedException();

    /// <summary>
    /// Called when a dependency changed handler has triggered
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The e</param>
    private void OnDependencyChangedHandler(object sender, EventArgs e)
    {
        // FeatureChanged fires on every dependency change, even when the value did not flip.
        _isEnabled = IsEnabled();
        NotifyFeatureChanged(_isEnabled);
    }

    /// <summary>
    /// Called when classic redirection device has changed.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The e</param>
    private void OnClassicRedirectionDeviceChangeHandler(object sender, ClassicRedirectionDeviceChangedEventArgs e)
    {
        if (_redirectionService.ModeId == ModeId.Classic)
        {
            // Checks every classic redirection id and skips ids whose target device is null or
            // empty. It is true once any target's features contain SonarCiaran; with no routed
            // device it gives false.
            _isEnabled = IsSonarClassicCiaranEnabled();
            NotifyFeatureChanged(_isEnabled);
        }
    }

    /// <summary>
    /// Called when stream redirection device has changed.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The e</param>
    private void OnStreamRedirectionDeviceChangeHandler(object sender, StreamRedirectionDeviceChangedEventArgs e)
    {
        // A stream routing change while in Classic mode cannot affect the classic result, so it
        // raises no event.
        if (_redirectionService.ModeId == ModeId.Stream)
        {
            // Same check as the classic one, but over every StreamRedirectionId except Chat.
            _isEnabled = IsSonarStreamCiaranEnabled();
            NotifyFeatureChanged(_isEnabled);
        }
    }

    /// <summary>
    /// Determines whether [is sonar classic ciaran enabled].
    /// </summary>
    /// <returns></returns>
    private bool IsSonarClassicCiaranEnabled()
        => _classicRedirectionService
               .RedirectionIds
               .Select(redirectionId => new
                   {
                       redirectionId,
                       targetDeviceId = _classicRedirectionService.GetDeviceId(redirectionId)
                   })
               .Where(a => !string.IsNullOrEmpty(a.targetDeviceId))
               .Select(a => new
                   {
                       a.targetDeviceId,
                       redirectionDeviceFeatures = _deviceMetadataService.GetFeaturesForDevice(a.targetDeviceId)
                   })
               .Where(a => a.redirectionDeviceFeatures.Contains(Feature.SonarCiaran))
               .Select(a => a.targetDeviceId)
               .Any();

    /// <summary>
    /// Determines whether [is sonar stream ciaran enabled].
    /// </summary>
    /// <returns></returns>
    private bool IsSonarStreamCiaranEnabled()
        => _ciaranStreamIds
               .Select(streamId => new
                   {
                       streamId,
                       targetDeviceId = _streamRedirectionService.GetDeviceId(streamId)
                   })
               .Where(a => !string.IsNullOrEmpty(a.targetDeviceId))
               .Select(a => new
                   {
                       a.targetDeviceId,
                       redirectionDeviceFeatures = _deviceMetadataService.GetFeaturesForDevice(a.targetDeviceId)
                   })
               .Where(a => a.redirectionDeviceFeatures.Contains(Feature.SonarCiaran))
               .Select(a => a.targetDeviceId)
               .Any();

    /// <summary>
    /// Notifies the status of the feature changed.
    /// </summary>
    /// <param name="isEnabled"></param>
    private void NotifyFeatureChanged(bool isEnabled)
    {
        // Subscribers run synchronously on the thread that raised the dependency event.
        FeatureChanged?.Invoke(
            this,
            new FeatureChangedEventArgs(
                Feature.SonarCiaran,
                isEnabled));
    }

    /// <summary>
    /// Determines whether enabled.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="NotImplementedException"></exception>
    private bool IsEnabled()
    {
        // The mode alone decides which set of routes is checked; devices routed in the inactive
        // mode are never looked at.
        if (_redirectionService.ModeId == ModeId.Classic)
        {
            return IsSonarClassicCiaranEnabled();
        }

        if (_redirectionService.ModeId == ModeId.Stream)
        {
            return IsSonarStreamCiaranEnabled();
        }

        // Reached for any mode besides Classic and Stream. Because this runs in the constructor
        // and in OnDependencyChangedHandler, the exception surfaces there.
        throw new NotImplementedException();
    }

    /// <inheritdoc />
    public FeatureData GetFeature(Feature featureId)
    {
        // SonarCiaran is the only feature this watcher answers for.
        if (featureId != Feature.SonarCiaran)
        {
            return null;
        }

        // IsEnabled reads the cached state, and Data is always null.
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
