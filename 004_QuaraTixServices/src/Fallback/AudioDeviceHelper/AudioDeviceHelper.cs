/*
 * Adapts audio device services for fallback handling: it looks devices up through the information
 * service, relays interop and redirection events to its own listeners, and keeps a list of ids
 * seen in device-added events. When a default-device event names one of those ids, it tells the
 * Sonar device service to restore classic defaults and drops the id, so a reset follows only a
 * device that was added while this helper was listening.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Logging;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.SonarDevices;

namespace QuaraTix.Services.Fallback.AudioDeviceHelper
{
    public class AudioDeviceHelper : IAudioDeviceHelper
    {
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly ISonarDeviceService _sonarDeviceService;
        private readonly IClassicRedirectionService _redirectionService;
        private readonly ILogger _logger;
        /// <summary>
        /// Ids of valid devices reported as added and not yet seen in a default-device event;
        /// OnDeviceAddedEvent fills it and OnDefaultDeviceEvent consumes it. A duplicate add leaves
        /// two entries, and each default event removes only one of them.
        /// </summary>
        private readonly List<string> _addedDeviceIds = new List<string>();

        public event EventHandler<ClassicRedirectionDeviceChangedEventArgs> RedirectionDeviceChanged;
        public event EventHandler<DeviceStateEventArgs> DeviceStateEvent;
        public event EventHandler<DeviceEventArgs> DeviceAddedEvent;
        public event EventHandler<DeviceEventArgs> DeviceRemovedEvent;

        public AudioDeviceHelper(
            IAudioDevicesInformationService audioDevicesInformationService,
            IAudioDevicesInteropService audioDevicesInteropService,
            ISonarDeviceService sonarDeviceService,
            IClassicRedirectionService redirectionService,
            ILogger logger)
        {
            _audioDevicesInformationService = audioDevicesInformationService ??
                                              throw new ArgumentNullException(nameof(audioDevicesInformationService));
            // The interop service is checked but not kept, since it is only needed to attach the
            // four handlers below.
            ArgumentNullException.ThrowIfNull(audioDevicesInteropService, nameof(audioDevicesInteropService));
            _sonarDeviceService =
                sonarDeviceService ?? throw new ArgumentNullException(nameof(sonarDeviceService));
            _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _redirectionService.DeviceChanged += OnRedirectionDeviceChanged;

            audioDevicesInteropService.DefaultDeviceEvent += OnDefaultDeviceEvent;
            audioDevicesInteropService.DeviceAddedEvent += OnDeviceAddedEvent;
            audioDevicesInteropService.DeviceStateEvent += OnDeviceStateEvent;
            audioDevicesInteropService.DeviceRemovedEvent += OnDeviceRemovedEvent;
        }

        public AudioDevice GetAudioDevice(string id)
        {
            try
            {
                // Null or empty ids return null without calling the service; lookup exceptions are
                // logged as warnings and also yield null.
                return string.IsNullOrEmpty(id) ? null : _audioDevicesInformationService.GetAudioDevice(id);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, $"Cannot get audio device {id}");
            }

            return null;
        }

        public bool IsActiveDevice(string id)
        {
            return _audioDevicesInformationService.GetActiveAudioDevice(id) != null;
        }

        public bool IsValidDevice(string id)
        {
            var device = GetAudioDevice(id);
            if (device == null)
            {
                return false;
            }

            // Besides unknown ids and failed lookups, devices flagged as VAD count as invalid.
            return !device.IsVad;
        }

        private void OnDefaultDeviceEvent(object sender, DefaultDeviceEventArgs e)
        {
            // Only a default change to a device recorded by OnDeviceAddedEvent triggers the
            // classic-defaults reset, and removing the id afterwards limits each recorded add to
            // one reset.
            if (_addedDeviceIds.Contains(e.DeviceID))
            {
                _sonarDeviceService.DefaultClassicDevices();
                _addedDeviceIds.Remove(e.DeviceID);
            }
        }

        private void OnDeviceAddedEvent(object sender, DeviceEventArgs e)
        {
            // Invalid devices (empty id, failed lookup or VAD) are neither recorded nor forwarded
            // to DeviceAddedEvent subscribers.
            if (!IsValidDevice(e.DeviceID))
            {
                return;
            }
            _addedDeviceIds.Add(e.DeviceID);
            // The original sender is passed on, not this helper.
            DeviceAddedEvent?.Invoke(sender, e);
        }

        private void OnDeviceStateEvent(object sender, DeviceStateEventArgs e)
        {
            DeviceStateEvent?.Invoke(sender, e);
        }

        public void SetRedirectionDeviceId(DeviceRole role, string deviceId)
        {
            // The role is mapped to a redirection id before the redirection service stores the
            // device id for it.
            _redirectionService.SetDeviceId(role.ToRedirectionId(), deviceId);
        }

        private void OnRedirectionDeviceChanged(object sender, ClassicRedirectionDeviceChangedEventArgs e)
        {
            RedirectionDeviceChanged?.Invoke(sender, e);
        }

        private void OnDeviceRemovedEvent(object sender, DeviceEventArgs e)
        {
            DeviceRemovedEvent?.Invoke(sender, e);
        }
    }
}
