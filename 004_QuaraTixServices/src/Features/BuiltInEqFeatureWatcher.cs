/*
 * Reports whether the built-in EQ feature is in use, and on which engine devices, by checking the
 * redirections of the current mode. The constructor subscribes to device changes for both modes,
 * to mode changes and to engine metadata updates. Each of these raises FeatureChanged with a fresh
 * IsEnabled and GetData result. Both results come from GetFeatureRedirectionIds, which reads the
 * mode at call time, so every notification reflects the state at the moment it is raised.
 */
using QuaraTix.Logging;
using QuaraTix.Models.AudioDeviceMetadata;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Interfaces.Features;

namespace QuaraTix.Services.Features;

public class BuiltInEqFeatureWatcher : IFeatureWatcher
{
    private readonly IEngineCommunicationService _engineCommunicationService;
    private readonly IClassicRedirectionService _classicRedirectionService;
    private readonly IStreamRedirectionService _streamRedirectionService;
    private readonly IRedirectionService _redirectionService;
    private readonly ILogger _logger;

    public event EventHandler<FeatureChangedEventArgs>? FeatureChanged;

    public BuiltInEqFeatureWatcher(
        IEngineCommunicationService engineCommunicationService,
        IClassicRedirectionService classicRedirectionService,
        IStreamRedirectionService streamRedirectionService,
        IRedirectionService redirectionService,
        ILogger logger)
    {
        _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
        _classicRedirectionService = classicRedirectionService ?? throw new ArgumentNullException(nameof(classicRedirectionService));
        _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
        _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _classicRedirectionService.DeviceChanged += OnClassicDeviceChanged;
        _streamRedirectionService.StreamDeviceChanged += OnStreamDeviceChanged;

        // A mode switch changes which redirection set GetFeatureRedirectionIds reads, so the
        // current state is re-sent whatever the previous mode was.
        _redirectionService.ModeChanged += (s, e) =>
            FeatureChanged!(this, new FeatureChangedEventArgs<IEnumerable<EngineDevice>>(
                Feature.ProSonarBuiltInEq,
                IsEnabled(Feature.ProSonarBuiltInEq),
                GetData(Feature.ProSonarBuiltInEq) as IEnumerable<EngineDevice>));

        // New engine metadata can change which devices report support for the feature, so the
        // filter in GetFeatureRedirectionIds may give a different answer even when no redirection
        // moved.
        _engineCommunicationService.EngineMmDevicesMetadataListUpdated += (s, e) =>
            FeatureChanged!(this, new FeatureChangedEventArgs<IEnumerable<EngineDevice>>(
                Feature.ProSonarBuiltInEq,
                IsEnabled(Feature.ProSonarBuiltInEq),
                GetData(Feature.ProSonarBuiltInEq) as IEnumerable<EngineDevice>));
    }

    #region IFeatureWatcher

    public FeatureData? GetFeature(Feature featureId)
    {
        if (featureId != Feature.ProSonarBuiltInEq)
            return null;
        return new FeatureData
        {
            Id = featureId,
            IsEnabled = IsEnabled(featureId),
            Data = GetData(featureId)
        };
    }

    public bool IsEnabled(Feature featureId)
    {
        if (featureId != Feature.ProSonarBuiltInEq)
            return false;

        // Any() stops at the first device that passes the support filter, so devices after it are
        // not queried.
        return GetFeatureRedirectionIds().Any();
    }

    public void SetIsEnabled(Feature featureId, bool isEnabled)
        => throw new NotImplementedException();

    /// <summary>
    /// Returns the list of EngineDevice corresponding to devices using this feature.
    /// May be empty but not null.
    /// </summary>
    public object? GetData(Feature featureId)
    {
        if (featureId != Feature.ProSonarBuiltInEq)
            return null;

        // A new list is built on every call, so two calls never return the same reference, even
        // when they hold the same devices.
        var list = new List<EngineDevice>();
        foreach (var id in GetFeatureRedirectionIds())
            list.Add(_engineCommunicationService.GetEngineDevice(id));
        return list;
    }

    #endregion

    #region Event handlers

    private void OnStreamDeviceChanged(object? sender, StreamRedirectionDeviceChangedEventArgs e)
    {
        // Stream redirection changes matter only while Stream is the active mode, because
        // otherwise the classic redirections decide the result.
        if (_redirectionService.ModeId == ModeId.Stream)
        {
            FeatureChanged!(this, new FeatureChangedEventArgs<IEnumerable<EngineDevice>>(
               Feature.ProSonarBuiltInEq,
               IsEnabled(Feature.ProSonarBuiltInEq),
               GetData(Feature.ProSonarBuiltInEq) as IEnumerable<EngineDevice>));
        }
    }

    private void OnClassicDeviceChanged(object? sender, ClassicRedirectionDeviceChangedEventArgs e)
    {
        // Failures while computing the state or running subscribers are logged here and not passed
        // on to the classic redirection service that raised the event.
        try
        {
            if (_redirectionService.ModeId == ModeId.Classic)
            {
                FeatureChanged!(this, new FeatureChangedEventArgs<IEnumerable<EngineDevice>>(
                   Feature.ProSonarBuiltInEq,
                   IsEnabled(Feature.ProSonarBuiltInEq),
                   GetData(Feature.ProSonarBuiltInEq) as IEnumerable<EngineDevice>));
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "uncatched error in OnClassicDeviceChanged");
        }
    }

    #endregion

    #region Other methods

    /// <summary>
    /// A redirection points at devices using this feature.
    /// This method returns the reachable redirections, aka. corresponding to the current mode.
    /// </summary>
    private IEnumerable<string> GetFeatureRedirectionIds()
    {
        // Any mode other than Classic uses the stream redirections. Distinct removes repeated
        // device ids, so a device shared by several redirections appears once. For example,
        // classic redirections on devices A, A and B give the ids A and B.
        var redirectionIds = _redirectionService.ModeId == ModeId.Classic
            ? _classicRedirectionService.ClassicRedirections.Select(r => r.DeviceId).Distinct()
            : _streamRedirectionService.StreamRedirections.Select(r => r.DeviceId).Distinct();

        // The filter is deferred and runs each time the result is enumerated, checking support
        // against the mode read at that time. In the A and B example, if only B supports the
        // feature in the current mode, IsEnabled is true and GetData holds one device.
        return redirectionIds.Where(id => _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(id, Feature.ProSonarBuiltInEq, _redirectionService.ModeId));
    }

    #endregion
}
