/*
 * Builds a status snapshot for each virtual audio device whose role is in a fixed allow-list, and
 * pushes a fresh snapshot to VadStatusUpdated whenever a dependency reports a change. GetVadStatus
 * reads every device regardless of state and drops disallowed roles. It then resolves each role's
 * redirection device through the classic or stream redirection service, depending on the current
 * mode, and attaches the selected config. Redirection, mode, default-device and config events
 * always rebuild the full list, while device state events rebuild it only when the changed device
 * has an allowed role. Subscriptions are made in the constructor, so events can fire as soon as
 * construction finishes.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Configs;
using QuaraTix.Models.Events.Status;
using QuaraTix.Models.Modes;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaraTix.Services.Services
{
    /// <inheritdoc cref="IVadStatusService"/>
    public class VadStatusService : IVadStatusService
    {
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IClassicRedirectionService _classicRedirectionService;
        private readonly IStreamRedirectionService _streamRedirectionService;
        private readonly IModeService _modeService;
        private readonly IEngineCommunicationService _engineCommunicationService;
        private readonly IConfigsService _configsService;

        // VAD roles that we consider for sonar
        // Roles 0 and 4, which correspond to the SonarCoordination and NarrowBand roles respectively, are excluded
        private readonly List<DeviceRole> _vadStatusValidRoles = [
            DeviceRole.Multimedia,
            DeviceRole.Game,
            DeviceRole.Chat,
            DeviceRole.Aux,
            DeviceRole.Mic,
        ];

        /// <inheritdoc/>
        public event EventHandler<IEnumerable<VadStatus>> VadStatusUpdated;

        /// <summary>
        ///     Initializes a new instance of the <see cref="VadStatusService"/> class.
        /// </summary>
        public VadStatusService(
            IAudioDevicesInteropService audioDevicesInteropService,
            IAudioDevicesInformationService audioDevicesInformationService,
            IClassicRedirectionService classicRedirectionService,
            IStreamRedirectionService streamRedirectionService,
            IModeService modeService,
            IEngineCommunicationService engineCommunicationService,
            IConfigsService configsService)
        {
            // The interop service is only checked and used for the event subscriptions below; it
            // is not kept in a field, so no other member can call it.
            ArgumentNullException.ThrowIfNull(audioDevicesInteropService);
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _classicRedirectionService = classicRedirectionService ?? throw new ArgumentNullException(nameof(classicRedirectionService));
            _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
            _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));
            _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
            _configsService = configsService ?? throw new ArgumentNullException(nameof(configsService));

            // After initialization, classic redirection service will start to raise device change events
            _classicRedirectionService.DeviceChanged += DependencyChangedEventHandler;

            // After initialization, stream redirection service will start to raise device change events
            _streamRedirectionService.StreamDeviceChanged += DependencyChangedEventHandler;

            // Device state changes that aren't relevant will be filtered out by the event handler
            audioDevicesInteropService.DefaultDeviceEvent += DependencyChangedEventHandler;
            // State events go to a filtering handler instead of the shared one, so state changes
            // of unrelated devices do not trigger a rebuild.
            audioDevicesInteropService.DeviceStateEvent += OnDeviceStateChanged;

            // After initialization, mode service will start to raise mode change events
            _modeService.ModeChanged += DependencyChangedEventHandler;

            _configsService.ConfigSelected += DependencyChangedEventHandler;
        }

        /// <inheritdoc/>
        public IEnumerable<VadStatus> GetVadStatus()
        {
            // Passing null and State.All with disabled ports included means inactive virtual
            // devices still appear, reported with IsChannelEnabled false. A redirection device
            // counts as enabled only when its id is non-empty, the information service finds it,
            // and it is Active; otherwise both the id and the engine-reported name are null.
            // ToList runs every lookup once here, so subscribers get a fixed list rather than a
            // query that re-reads the services on each enumeration.
            return _audioDevicesInformationService
                .GetAudioDevices(
                    null,
                    State.All,
                    includeDisabledPorts: true)
                .Where(vad => IsRoleValid(vad.Role))
                .Select(vad => new { vad, redirectionDeviceId = GetRedirectionDeviceId(vad.Role.ToRedirectionId()) })
                .Select(a => new
                {
                    a.vad,
                    a.redirectionDeviceId,
                    isRedirectionDeviceEnabled = !string.IsNullOrEmpty(a.redirectionDeviceId)
                        && _audioDevicesInformationService.GetAudioDevice(a.redirectionDeviceId) is AudioDevice redirectionDevice
                        && redirectionDevice.State == State.Active,
                })
                .Select(a => new { a, selectedConfig = _configsService.GetSelectedConfig(a.vad.Role.ToVirtualAudioDevice()) })
                .Select(a => new VadStatus()
                {
                    Id = a.a.vad.ID,
                    DataFlow = a.a.vad.DataFlow,
                    DefaultRole = a.a.vad.DefaultRole,
                    VirtualAudioDevice = a.a.vad.Role,
                    IsChannelEnabled = a.a.vad.State == State.Active,
                    StreamRedirectionDevice = a.a.isRedirectionDeviceEnabled ? a.a.redirectionDeviceId : null,
                    StreamRedirectionDeviceName = a.a.isRedirectionDeviceEnabled ? _engineCommunicationService.GetEngineDevice(a.a.redirectionDeviceId)?.Name : null,
                    Config = a.selectedConfig == null ? null : new ConfigStatus()
                    {
                        Id = a.selectedConfig.Id,
                        Name = a.selectedConfig.Name,
                    },
                })
                .ToList();
        }

        /// <summary>
        /// Shared handler for every dependency event; sender and arguments are ignored and the
        /// whole list is recomputed.
        /// </summary>
        private void DependencyChangedEventHandler(object sender, EventArgs e)
        {
            VadStatusUpdated?.Invoke(this, GetVadStatus());
        }

        private void OnDeviceStateChanged(object sender, DeviceStateEventArgs e)
        {
            // Filter out events relevant for non vad devices
            AudioDevice vad = _audioDevicesInformationService.GetAudioDevice(e.DeviceID);
            // A null lookup covers ids the information service does not know; those are dropped
            // just like devices whose role is outside the allow-list.
            if (vad != null && IsRoleValid(vad.Role))
            {
                VadStatusUpdated?.Invoke(this, GetVadStatus());
            }
        }

        /// <summary>
        /// In Classic mode the role's redirection id goes straight to the classic service.
        /// Otherwise voice chat maps to its own stream slot and every other role shares one stream
        /// device. Advanced is preferred, and Basic is used when Advanced is null or empty, so with
        /// Advanced unset and Basic set, Game and Multimedia both resolve to the Basic device.
        /// </summary>
        private string GetRedirectionDeviceId(RedirectionId redirectionId)
        {
            if (_modeService.ModeId == ModeId.Classic)
            {
                return _classicRedirectionService.GetDeviceId(redirectionId);
            }

            if (redirectionId == RedirectionId.VoiceChat)
            {
                return _streamRedirectionService.GetDeviceId(StreamRedirectionId.VoiceChat);
            }

            string deviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Advanced);
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Basic);
            }

            return deviceId;
        }

        /// <summary>
        /// Linear Contains over the five allowed roles; any role not listed is excluded from every
        /// snapshot and never triggers an event.
        /// </summary>
        private bool IsRoleValid(DeviceRole role)
        {
            return _vadStatusValidRoles.Contains(role);
        }
    }
}
