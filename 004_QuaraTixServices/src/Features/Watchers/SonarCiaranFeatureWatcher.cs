/*
 * Tracks whether any device targeted by a redirection lists Feature.SonarCiaran, keeping the
 * answer in a cached flag. A full scan runs at construction, on mode changes and on engine
 * metadata refreshes: it covers the classic redirections in Classic mode or the non-Streaming
 * stream redirections in Stream mode. A single device change instead sets the flag from the newly
 * assigned device alone, and only when the mode matches the kind of redirection that changed.
 * Every update raises FeatureChanged without payload data, even when the value did not change.
 */
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Features.Events;
using QuaraTix.Services.Redirections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaraTix.Services.Features.Watchers
{
   public class SonarCiaranFeatureWatcher : IFeatureWatcher
   {
      /// <summary>
      /// Holds every stream redirection id except Streaming. Cast and Where are deferred, so the
      /// filter reruns on each enumeration over the array GetValues built once.
      /// </summary>
      private static readonly IEnumerable<StreamRedirectionId> _ciaranStreamIds = Enum.GetValues(typeof(StreamRedirectionId)).Cast<StreamRedirectionId>().Where(id => id != StreamRedirectionId.Streaming);

      private readonly IClassicRedirectionService _classicRedirectionService;
      private readonly IEngineCommunicationService _engineCommunicationService;
      private readonly IStreamRedirectionService _streamRedirectionService;
      private readonly IRedirectionService _redirectionService;
      /// <summary>
      /// Cached result read by IsEnabled(Feature). It is written only by the constructor and the
      /// event handlers.
      /// </summary>
      private bool _isEnabled;

      public SonarCiaranFeatureWatcher(IEngineCommunicationService engineCommunicationService, IRedirectionService redirectionService,
         IClassicRedirectionService classicRedirectionService, IStreamRedirectionService streamRedirectionService)
      {
         _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
         _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
         _classicRedirectionService = classicRedirectionService ?? throw new ArgumentNullException(nameof(classicRedirectionService));
         _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));

         _engineCommunicationService.EngineMmDevicesMetadataListUpdated += OnDependencyChangedHandler;
         _classicRedirectionService.DeviceChanged += OnClassicRedirectionDeviceChangeHandler;
         _streamRedirectionService.StreamDeviceChanged += OnStreamRedirectionDeviceChangeHandler;
         _redirectionService.ModeChanged += OnDependencyChangedHandler;

         // Runs after the subscriptions. It throws NotSupportedException when the mode is neither
         // Classic nor Stream, so construction fails in that case.
         _isEnabled = IsEnabled();
      }

      public event EventHandler<FeatureChangedEventArgs>? FeatureChanged;

      /// <summary>
      /// Returns the cached flag without recomputing; any feature other than SonarCiaran gives
      /// false.
      /// </summary>
      public bool IsEnabled(Feature featureId)
      {
         return featureId is Feature.SonarCiaran && _isEnabled;
      }

      public void SetIsEnabled(Feature featureId, bool isEnabled)
      {
         throw new InvalidOperationException();
      }

      /// <summary>
      /// Full recompute for mode changes and metadata refreshes. An unsupported mode throws out of
      /// this handler to whichever service raised the event.
      /// </summary>
      private void OnDependencyChangedHandler(object? sender, EventArgs e)
      {
         _isEnabled = IsEnabled();
         NotifyFeatureChanged(_isEnabled);
      }

      /// <summary>
      /// Ignored outside Classic mode. The flag takes the new device's support alone. For example,
      /// if redirection A's device supports the feature and B is switched to a device that does
      /// not, the flag becomes false until the next full scan.
      /// </summary>
      private void OnClassicRedirectionDeviceChangeHandler(object? sender, ClassicRedirectionDeviceChangedEventArgs e)
      {
         if (_redirectionService.ModeId == ModeId.Classic)
         {
            _isEnabled = _engineCommunicationService.GetDeviceFeatures(e.NewDeviceId).Contains(Feature.SonarCiaran);
            NotifyFeatureChanged(_isEnabled);
         }
      }

      /// <summary>
      /// Applies the same rule to stream redirections in Stream mode. Nothing here filters by which
      /// redirection changed, so a Streaming change, which the full scan skips, also sets the flag.
      /// </summary>
      private void OnStreamRedirectionDeviceChangeHandler(object? sender, StreamRedirectionDeviceChangedEventArgs e)
      {
         if (_redirectionService.ModeId == ModeId.Stream)
         {
            _isEnabled = _engineCommunicationService.GetDeviceFeatures(e.DeviceId).Contains(Feature.SonarCiaran);
            NotifyFeatureChanged(_isEnabled);
         }
      }

      /// <summary>
      /// Pairs each classic redirection with its target device, drops empty ids and fetches each
      /// device's features from the engine. Any stops at the first device listing SonarCiaran. No
      /// redirections, or none bound, gives false.
      /// </summary>
      private bool IsSonarClassicCiaranEnabled()
      {
         return _classicRedirectionService.RedirectionIds.Select(redirectionId => new { redirectionId, targetDeviceId = _classicRedirectionService.GetDeviceId(redirectionId) })
             .Where(a => !string.IsNullOrEmpty(a.targetDeviceId))
             .Select(a => new { a, redirectionDeviceFeatures = _engineCommunicationService.GetDeviceFeatures(a.targetDeviceId) })
             .Where(a => a.redirectionDeviceFeatures.Contains(Feature.SonarCiaran))
             .Select(a => a.a.targetDeviceId)
             .Any();
      }

      /// <summary>
      /// Runs the same scan over the non-Streaming stream redirections, querying the engine once
      /// per bound device until one matches.
      /// </summary>
      private bool IsSonarStreamCiaranEnabled()
      {
         return _ciaranStreamIds.Select(streamId => new { streamId, targetDeviceId = _streamRedirectionService.GetDeviceId(streamId) })
               .Where(a => !string.IsNullOrEmpty(a.targetDeviceId))
               .Select(a => new { a, redirectionDeviceFeatures = _engineCommunicationService.GetDeviceFeatures(a.targetDeviceId) })
               .Where(a => a.redirectionDeviceFeatures.Contains(Feature.SonarCiaran))
               .Select(a => a.a.targetDeviceId)
               .Any();
      }

      /// <summary>
      /// Uses the non-generic args, so no data travels with the notification.
      /// </summary>
      private void NotifyFeatureChanged(bool isEnabled)
      {
         FeatureChanged?.Invoke(this, new FeatureChangedEventArgs(Feature.SonarCiaran, isEnabled));
      }

      /// <summary>
      /// Chooses the scan by mode; every other mode throws NotSupportedException.
      /// </summary>
      private bool IsEnabled()
      {
         if (_redirectionService.ModeId == ModeId.Classic)
         {
            return IsSonarClassicCiaranEnabled();
         }
         else if (_redirectionService.ModeId == ModeId.Stream)
         {
            return IsSonarStreamCiaranEnabled();
         }
         else
            throw new NotSupportedException();
      }

      public FeatureData? GetFeature(Feature featureId)
      {
         if (featureId != Feature.SonarCiaran)
            return null;

         return new FeatureData()
         {
            Id = featureId,
            IsEnabled = IsEnabled(featureId),
            Data = GetData(featureId)
         };
      }

      /// <summary>
      /// The feature carries no data: null is returned for every id, so GetFeature always reports
      /// Data as null.
      /// </summary>
      public object? GetData(Feature featureId)
      {
         return null;
      }
   }

}
