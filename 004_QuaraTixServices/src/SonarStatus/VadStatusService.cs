/*
 * Produces a status entry for each active or disabled device whose role is one of five listed
 * roles. Each entry combines the device's own state, the redirection output chosen for that role
 * under the current mode, that output's engine name, and the selected config. The constructor
 * subscribes to redirection, default-device, mode, config and engine-metadata events. Each of
 * these recomputes the full list and raises VadStatusUpdated. Device state events do the same only
 * when the device has a listed role. GetRedirectionDeviceId picks the output id from the classic
 * or stream redirection service depending on the mode.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Events.Status;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Configs;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Mode;
using QuaraTix.Services.Redirections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaraTix.Services.SonarStatus
{
    public class VadStatusService : IVadStatusService
    {
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IClassicRedirectionService _classicRedirectionService;
        private readonly IStreamRedirectionService _streamRedirectionService;
        private readonly IModeService _modeService;
        private readonly IEngineCommunicationService _engineCommunicationService;
        private readonly IConfigsService _configsService;
        /// <summary>
        /// Only these roles are reported or trigger updates on state changes. Every other role,
        /// including None, is filtered out.
        /// </summary>
        private readonly List<DeviceRole> _vadStatusValidRoles = [
            DeviceRole.Game,
            DeviceRole.ChatRender,
            DeviceRole.Media,
            DeviceRole.Aux,
            DeviceRole.ChatCapture
            ];
        /// <summary>
        /// Raised with a freshly computed full list, not just the entry that changed.
        /// </summary>
        public event EventHandler<IEnumerable<VadStatus>>? VadStatusUpdated;

        public VadStatusService(IAudioDevicesInteropService audioDevicesInteropService, IAudioDevicesInformationService audioDevicesInformationService, IClassicRedirectionService classicRedirectionService, IStreamRedirectionService streamRedirectionService, IModeService modeService, IEngineCommunicationService engineCommunicationService, IConfigsService configsService)
        {
            // The interop service is used only to subscribe to its events, so it is null-checked
            // but not stored.
            ArgumentNullException.ThrowIfNull(audioDevicesInteropService);
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _classicRedirectionService = classicRedirectionService ?? throw new ArgumentNullException(nameof(classicRedirectionService));
            _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
            _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));
            _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
            _configsService = configsService ?? throw new ArgumentNullException(nameof(configsService));
            // These subscriptions are not removed in this class, so the handlers stay attached for
            // the object's lifetime.
            _classicRedirectionService.DeviceChanged += DependencyChangedEventHandler;
            _streamRedirectionService.StreamDeviceChanged += DependencyChangedEventHandler;
            audioDevicesInteropService.DefaultDeviceEvent += DependencyChangedEventHandler;
            audioDevicesInteropService.DeviceStateEvent += OnDeviceStateChanged;
            _modeService.ModeChanged += DependencyChangedEventHandler;
            _configsService.ConfigSelected += DependencyChangedEventHandler;
            _configsService.SelectedConfigRenamed += DependencyChangedEventHandler;
            _engineCommunicationService.EngineMmDevicesMetadataListUpdated += DependencyChangedEventHandler;
        }

        public IEnumerable<VadStatus> GetVadStatus()
        {
            // Each device in turn passes through these steps. It is kept only if its role is
            // listed. The redirection output id for its role is looked up. That output counts as
            // enabled only when the id is non-empty and the device with that id is Active. The
            // selected config for the role is then fetched. ToList at the end evaluates the query
            // once, so callers get a fixed list.
            return _audioDevicesInformationService
                .GetAudioDevices(null, State.Active | State.Disabled, true, false)
                .Where(vad => IsRoleValid(vad.Role))
                .Select(vad => new
                {
                    vad,
                    redirectionDeviceId = GetRedirectionDeviceId(vad.Role.ToRedirectionId())
                }).Select(device => new
                {
                    device,
                    isRedirectionDeviceEnabled = !string.IsNullOrEmpty(device.redirectionDeviceId) && _audioDevicesInformationService.GetAudioDevice(device.redirectionDeviceId)?.State == State.Active
                })
                .Select(redirection => new
                {
                    redirection,
                    selectedConfig = _configsService.GetSelectedConfig(redirection.device.vad.Role.ToVirtualAudioDevice())
                })
                .Select(a =>
                {
                    // The output id and name are reported only when the output is enabled,
                    // otherwise both are null. The name is also null if the engine does not know
                    // the id. IsChannelEnabled is true only for Active, so a Disabled device is
                    // listed but marked off. Config is null when none is selected, otherwise only
                    // its Id and Name are copied.
                    return new VadStatus()
                    {
                        Id = a.redirection.device.vad.ID,
                        DataFlow = a.redirection.device.vad.DataFlow,
                        DefaultRole = a.redirection.device.vad.DefaultRole,
                        VirtualAudioDevice = a.redirection.device.vad.Role,
                        IsChannelEnabled = a.redirection.device.vad.State == State.Active,
                        StreamRedirectionDevice = a.redirection.isRedirectionDeviceEnabled ?
                            a.redirection.device.redirectionDeviceId :
                            null,
                        StreamRedirectionDeviceName = a.redirection.isRedirectionDeviceEnabled ?
                            _engineCommunicationService.GetEngineDevice(a.redirection.device.redirectionDeviceId)?.Name :
                            null,
                        Config = a.selectedConfig switch
                        {
                            null => null,
                            _ => new ConfigStatus()
                            {
                                Id = a.selectedConfig.Id,
                                Name = a.selectedConfig.Name
                            }
                        },
                    };
                })
                .ToList();
        }

        private void DependencyChangedEventHandler(object? sender, EventArgs e)
        {
            // Each event recomputes the whole list, so a burst of events runs one full query per
            // event.
            VadStatusUpdated?.Invoke(this, GetVadStatus());
        }

        private void OnDeviceStateChanged(object? sender, DeviceStateEventArgs e)
        {
            var audioDevice = _audioDevicesInformationService.GetAudioDevice(e.DeviceID);
            // State changes on unknown devices, or on devices outside the listed roles, raise
            // nothing.
            if (audioDevice != null && IsRoleValid(audioDevice.Role))
            {
                VadStatusUpdated?.Invoke(this, GetVadStatus());
            }
        }

        private string GetRedirectionDeviceId(RedirectionId redirectionId)
        {
            // In classic mode, the role's redirection id goes straight to the classic redirection
            // service.
            if (_modeService.ModeId is Models.Modes.ModeId.Classic)
                return _classicRedirectionService.GetDeviceId(redirectionId);

            // In any other mode, the auxiliary role always uses the monitoring output.
            if (redirectionId is RedirectionId.Aux)
                return _streamRedirectionService.GetDeviceId(StreamRedirectionId.Monitoring);

            string streamDevice = _streamRedirectionService.GetDeviceId(StreamRedirectionId.Streaming);
            // Other roles prefer the streaming output and fall back to monitoring when it is null
            // or empty. For example, if streaming is unset and monitoring is set, the monitoring
            // id is returned.
            if (string.IsNullOrEmpty(streamDevice))
                return _streamRedirectionService.GetDeviceId(StreamRedirectionId.Monitoring);

            return streamDevice;
        }

        private bool IsRoleValid(DeviceRole role)
        {
            // Linear lookup over the five listed roles.
            return _vadStatusValidRoles.Contains(role);
        }
    }
}
