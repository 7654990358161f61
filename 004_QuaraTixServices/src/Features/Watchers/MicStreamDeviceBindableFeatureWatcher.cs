/*
 * Reports whether the Bindable feature is available on the device bound to the Streaming stream
 * redirection. It requires Stream mode, a bound and active device, and engine support for the
 * feature on that device. Stream device changes, mode changes, device state changes and engine
 * metadata refreshes each raise FeatureChanged, with the engine device attached when the engine
 * reports support. The state is never stored: each query and each notification re-reads the
 * services. Outside callers cannot set it.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioDeviceMetadata;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Mode;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Features.Events;
using QuaraTix.Services.Redirections;
using System;

namespace QuaraTix.Services.Features.Watchers
{
   public class MicStreamDeviceBindableFeatureWatcher : IFeatureWatcher
   {
      private readonly IEngineCommunicationService _engineCommunicationService;
      private readonly IStreamRedirectionService _streamRedirectionService;
      private readonly IRedirectionService _redirectionService;
      private readonly IAudioDevicesInformationService _audioDevicesService;

      /// <summary>
      /// The interop service is used only to hook its device state event, so it is null-checked but
      /// not stored. All four subscriptions are made here, so the watcher reacts to events for as
      /// long as those services raise them to it.
      /// </summary>
      public MicStreamDeviceBindableFeatureWatcher(IEngineCommunicationService engineCommunicationService,
         IRedirectionService redirectionService, IStreamRedirectionService streamRedirectionService,
         IAudioDevicesInteropService audioDevicesInteropService,
         IAudioDevicesInformationService audioDevicesService)
      {
         ArgumentNullException.ThrowIfNull(audioDevicesInteropService);

         _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
         _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
         _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
         _audioDevicesService = audioDevicesService ?? throw new ArgumentNullException(nameof(audioDevicesService));

         _streamRedirectionService.StreamDeviceChanged += OnDependencyChangedHandler;
         _redirectionService.ModeChanged += OnDependencyChangedHandler;
         audioDevicesInteropService.DeviceStateEvent += DeviceStateChangedEventHandler;
         _engineCommunicationService.EngineMmDevicesMetadataListUpdated += OnEngineMmDevicesMetadataListUpdated;
      }

      /// <summary>
      /// Engine metadata may change which features a device reports, so both the flag and the
      /// payload are recomputed. The cast gives null when GetData returns null.
      /// </summary>
      private void OnEngineMmDevicesMetadataListUpdated(object? sender, EventArgs e)
      {
         FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.Bindable, IsEnabled(Feature.Bindable), GetData(Feature.Bindable) as EngineDevice));
      }

      public event EventHandler<FeatureChangedEventArgs>? FeatureChanged;

      /// <summary>
      /// Every check must pass for true, in order: Stream mode, a non-empty Streaming device id, an
      /// active device per the information service, then engine support. A failure at any step
      /// keeps false. The engine is asked about the featureId passed in, not specifically Bindable.
      /// </summary>
      public bool IsEnabled(Feature featureId)
      {
         var isEnabled = false;

         if (_redirectionService.ModeId == ModeId.Stream)
         {
            var streamDeviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Streaming);
            if (!string.IsNullOrEmpty(streamDeviceId) && _audioDevicesService.GetActiveAudioDevice(streamDeviceId) is not null)
            {
               isEnabled = _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(streamDeviceId, featureId, _redirectionService.ModeId);
            }
         }

         return isEnabled;
      }

      /// <summary>
      /// Availability is derived from devices and mode, so writing it is rejected with an
      /// exception.
      /// </summary>
      public void SetIsEnabled(Feature featureId, bool isEnabled)
      {
         throw new InvalidOperationException();
      }

      /// <summary>
      /// Mode changes and stream device changes both funnel here and trigger a full recompute of
      /// flag and payload.
      /// </summary>
      private void OnDependencyChangedHandler(object? sender, EventArgs e)
      {
         FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.Bindable, IsEnabled(Feature.Bindable), GetData(Feature.Bindable) as EngineDevice));
      }

      /// <summary>
      /// Only state changes of the device currently bound to Streaming are handled. With nothing
      /// bound (empty id), the event is dropped silently.
      /// </summary>
      private void DeviceStateChangedEventHandler(object? sender, DeviceStateEventArgs e)
      {
         var deviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Streaming);
         if (!string.IsNullOrEmpty(deviceId) && e.DeviceID == deviceId)
         {
            var isEnabled = false;

            // For Active, the engine is asked directly with the current mode, skipping the
            // Stream-mode and active-device checks. The three listed inactive states force false.
            // Unlisted states keep the initial false.
            switch (e.State)
            {
               case State.Active:
                  isEnabled = _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, Feature.Bindable, _redirectionService.ModeId);
                  break;
               case State.Disabled:
               case State.Notpresent:
               case State.Unplugged:
                  isEnabled = false;
                  break;
            }

            // The payload is computed independently of e.State, so it reflects mode and engine
            // support only.
            FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.Bindable, isEnabled, GetData(Feature.Bindable) as EngineDevice));
         }
      }

      /// <summary>
      /// Any id other than Feature.Bindable returns null.
      /// </summary>
      public FeatureData? GetFeature(Feature featureId)
      {
         if (featureId != Feature.Bindable)
            return null;

         return new FeatureData()
         {
            Id = featureId,
            IsEnabled = IsEnabled(featureId),
            Data = GetData(featureId)
         };
      }

      /// <summary>
      /// Returns the engine device for the Streaming device when the mode is Stream and the engine
      /// reports Bindable support; otherwise it returns null. It does not check for an empty id or
      /// an active device before querying the engine.
      /// </summary>
      public object? GetData(Feature featureId)
      {
         if (featureId != Feature.Bindable || _redirectionService.ModeId != ModeId.Stream)
            return null;

         var deviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Streaming);
         return _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, Feature.Bindable, ModeId.Stream) ?
            _engineCommunicationService.GetEngineDevice(deviceId) :
            null;
      }
   }
}
