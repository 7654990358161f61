/*
 * Reports whether the line-out feature is available, working it out on demand from four inputs:
 * the redirection mode, the device bound to the Streaming stream redirection, whether that device
 * is active, and the engine's per-device feature support. Four source events each recompute the
 * state and raise FeatureChanged with the engine device as payload: stream device change, mode
 * change, device state change and engine metadata refresh. Nothing is cached, so every query
 * re-reads the services and follows their current values. Setting the state from outside is
 * refused.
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
   public class MicLineOutFeatureWatcher : IFeatureWatcher
   {
      private readonly IEngineCommunicationService _engineCommunicationService;
      private readonly IStreamRedirectionService _streamRedirectionService;
      private readonly IRedirectionService _redirectionService;
      private readonly IAudioDevicesInformationService _audioDevicesService;

      /// <summary>
      /// The interop service is needed only to subscribe to its device state event, so it is
      /// null-checked but not kept in a field. Handlers are attached before the constructor
      /// returns, so any event a dependency raises afterwards reaches this instance.
      /// </summary>
      public MicLineOutFeatureWatcher(IEngineCommunicationService engineCommunicationService,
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
      /// A metadata refresh can change what the engine reports as supported, so the whole state is
      /// re-derived. The as cast yields null when GetData returns null or something other than an
      /// EngineDevice.
      /// </summary>
      private void OnEngineMmDevicesMetadataListUpdated(object? sender, EventArgs e)
      {
         FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.LineOut, IsEnabled(Feature.LineOut), GetData(Feature.LineOut) as EngineDevice));
      }

      public event EventHandler<FeatureChangedEventArgs>? FeatureChanged;

      /// <summary>
      /// Returns true only if four conditions all hold. The mode must be Stream, the Streaming
      /// redirection must have a non-empty device id, the information service must report that
      /// device active, and the engine must report support for the given feature in the current
      /// mode. Any failed step leaves the default false. featureId is handed to the engine check
      /// unfiltered, so the answer is not limited to Feature.LineOut.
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
      /// The state is derived from devices and mode, so it cannot be set; every call throws.
      /// </summary>
      public void SetIsEnabled(Feature featureId, bool isEnabled)
      {
         throw new InvalidOperationException();
      }

      /// <summary>
      /// Shared by stream device changes and mode changes, since either can move the Streaming
      /// device or leave Stream mode. The state is rebuilt from scratch rather than adjusted.
      /// </summary>
      private void OnDependencyChangedHandler(object? sender, EventArgs e)
      {
         FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.LineOut, IsEnabled(Feature.LineOut), GetData(Feature.LineOut) as EngineDevice));
      }

      /// <summary>
      /// Events for any other device are ignored. An empty Streaming id means nothing is bound, so
      /// no notification is raised.
      /// </summary>
      private void DeviceStateChangedEventHandler(object? sender, DeviceStateEventArgs e)
      {
         var deviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Streaming);
         if (!string.IsNullOrEmpty(deviceId) && e.DeviceID == deviceId)
         {
            var isEnabled = false;

            // Active asks the engine with the current mode, without checking that the mode is
            // Stream and without the active-device lookup. Disabled, Notpresent and Unplugged give
            // false. Any other state falls through with the initial false.
            switch (e.State)
            {
               case State.Active:
                  isEnabled = _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, Feature.LineOut, _redirectionService.ModeId);
                  break;
               case State.Disabled:
               case State.Notpresent:
               case State.Unplugged:
                  isEnabled = false;
                  break;
            }

            // GetData does not read e.State, so the payload depends only on mode and engine
            // support, even when isEnabled is false here.
            FeatureChanged?.Invoke(this, new FeatureChangedEventArgs<EngineDevice>(Feature.LineOut, isEnabled, GetData(Feature.LineOut) as EngineDevice));
         }
      }

      /// <summary>
      /// Only Feature.LineOut is answered; every other id returns null.
      /// </summary>
      public FeatureData? GetFeature(Feature featureId)
      {
         if (featureId != Feature.LineOut)
            return null;

         return new FeatureData()
         {
            Id = featureId,
            IsEnabled = IsEnabled(featureId),
            Data = GetData(featureId)
         };
      }

      /// <summary>
      /// Returns the engine device bound to Streaming when the mode is Stream and the engine
      /// reports line-out support for it; otherwise it returns null. Unlike IsEnabled, it neither
      /// rejects an empty id nor asks whether the device is active.
      /// </summary>
      public object? GetData(Feature featureId)
      {
         if (featureId != Feature.LineOut || _redirectionService.ModeId != ModeId.Stream)
            return null;

         var deviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Streaming);
         return _engineCommunicationService.IsSteelseriesAudioDeviceSupportsFeature(deviceId, Feature.LineOut, ModeId.Stream) ?
            _engineCommunicationService.GetEngineDevice(deviceId) :
            null;
      }
   }
}
