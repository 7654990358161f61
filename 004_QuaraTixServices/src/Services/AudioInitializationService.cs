/*
 * Brings the virtual audio devices up and down as a unit. Initialize activates every render and
 * capture device found in either the missing/disabled or the active state, makes the chat, game
 * and mic devices system defaults, and then starts stream redirections. DisableVads stops
 * redirections first and then disables the devices that are currently active. The _initialized
 * flag makes both calls idempotent: Initialize does nothing once it is set, and DisableVads does
 * nothing until it is set. Device state changes run on thread-pool tasks built by
 * GetVadStateChangeTasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    public class AudioInitializationService : IAudioInitializationService
    {
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IStreamRedirectionsService _redirectionService;
        private readonly ILogger _logger;

        /// <summary>
        /// Set only after redirections have started; if ActivateAndDefaultVads throws, it stays
        /// false and a later Initialize call retries the whole sequence.
        /// </summary>
        private bool _initialized;

        public AudioInitializationService(
            IAudioDevicesInformationService audioDevicesInformationService,
            ILogger logger,
            IStreamRedirectionsService redirectionService)
        {
            _audioDevicesInformationService = audioDevicesInformationService;
            _redirectionService = redirectionService;
            _logger = logger;
        }

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            ActivateAndDefaultVads();
            _redirectionService.StartRedirections();
            _initialized = true;
        }

        public void ActivateAndDefaultVads()
        {
            // Grab the VADs and save them to use later.
            var devices = _audioDevicesInformationService.GetAudioDevices(
                DeviceDataFlow.Render,
                State.MissingDeviceOrDisabled);
            // Devices reported as MissingDeviceOrDisabled or Active are collected. An empty result
            // throws, so Initialize stops before starting redirections.
            devices.AddRange(_audioDevicesInformationService.GetAudioDevices(
                DeviceDataFlow.Capture,
                State.MissingDeviceOrDisabled));
            devices.AddRange(_audioDevicesInformationService.GetAudioDevices(
                DeviceDataFlow.Render,
                State.Active));
            devices.AddRange(_audioDevicesInformationService.GetAudioDevices(
                DeviceDataFlow.Capture,
                State.Active));
            if (devices.Count == 0)
            {
                throw new InvalidOperationException("Unable to find our VADs");
            }

            // Activation finishes before the default-role loop because ActivateDevices blocks on
            // Task.WaitAll; a failure in any state change surfaces here as an AggregateException.
            ActivateDevices(devices);
            foreach (var vad in devices)
            {
                // A ChatFull device becomes default with no explicit role and GameFull becomes
                // default for Multimode. A ChatMicOnly device becomes the Communications default
                // only when it is a capture device; its render counterpart is skipped without a
                // log entry.
                switch (vad.Role)
                {
                    case DeviceRole.ChatFull:
                        _audioDevicesInformationService.SetAudioDeviceAsDefault(vad.ID);
                        break;

                    case DeviceRole.GameFull:
                        _audioDevicesInformationService.SetAudioDeviceAsDefault(vad.ID, DeviceDefaultRoles.Multimode);
                        break;

                    case DeviceRole.ChatMicOnly:
                        if (vad.DataFlow == DeviceDataFlow.Capture)
                        {
                            _audioDevicesInformationService.SetAudioDeviceAsDefault(vad.ID, DeviceDefaultRoles.Communications);
                        }

                        break;

                    // Any other role, including None, is only logged and its default status is
                    // left unchanged.
                    default:
                        _logger.Error($"Tried to set default role for {vad.Role}");
                        break;
                }
            }
        }

        public void DisableVads()
        {
            if (!_initialized)
            {
                return;
            }

            // Only currently active devices are gathered, so devices that are already disabled are
            // not touched again.
            var devices = _audioDevicesInformationService.GetAudioDevices(
                DeviceDataFlow.Render,
                State.Active);
            devices.AddRange(_audioDevicesInformationService.GetAudioDevices(
                DeviceDataFlow.Capture,
                State.Active));
            
            // Redirections are stopped before the devices they use are disabled.
            _redirectionService.StopRedirections();
            DisableDevices(devices);
            _initialized = false;
        }

        private void ActivateDevices(IReadOnlyCollection<AudioDevice> devices)
        {
            var tasks = GetVadStateChangeTasks(devices, true);
            Task.WaitAll(tasks.ToArray());
        }

        private void DisableDevices(IReadOnlyCollection<AudioDevice> devices)
        {
            var tasks = GetVadStateChangeTasks(devices, false);
            foreach (var task in tasks)
            {
                task.ConfigureAwait(false);
            }
        }

        private List<Task> GetVadStateChangeTasks(IReadOnlyCollection<AudioDevice> devices, bool newStatus)
        {
            var tasks = new List<Task>();
            foreach (var device in devices)
            {
                // Devices with role None are skipped and get no task, so the returned list can be
                // shorter than the input.
                if (device.Role == DeviceRole.None)
                {
                    _logger.Error("Tried to change state of a non-Quaratix device");
                    continue;
                }

                // The lambda captures the per-iteration foreach variable, so each task changes the
                // state of its own device.
                var task = Task.Run(() =>
                {
                    _audioDevicesInformationService.SetAudioDeviceState(device.ID, newStatus);
                });
                tasks.Add(task);
            }

            return tasks;
        }
    }
}
