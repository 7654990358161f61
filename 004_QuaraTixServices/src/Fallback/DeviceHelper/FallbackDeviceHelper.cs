/*
 * Answers per-role fallback questions by combining the fallback list manager, device information
 * and the classic redirection target. Candidate devices are filtered to non-excluded, active and
 * optionally online ones. The list is then rotated to start just after the current redirection
 * target, so its first entry is the "next" device and its last entry is the "previous" one. The
 * constructor subscribes to interop and redirection events. State, removal and redirection events
 * are re-raised unchanged, while added events pass only for valid devices. Ids of those added
 * devices are held until a matching default-device event makes the sonar service reset classic
 * devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Fallback;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Fallback.ListManager;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.SonarDevices;

namespace QuaraTix.Services.Fallback.DeviceHelper
{
    /// <inheritdoc cref="IFallbackDeviceHelper"/>
    public class FallbackDeviceHelper : IFallbackDeviceHelper
    {
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly ISonarDeviceService _sonarDeviceService;
        private readonly IClassicRedirectionService _redirectionService;
        private readonly IFallbackListManager _fallbackListManager;
        private readonly ILogger _logger;

        /// <summary>
        /// Filled by OnDeviceAddedEvent and drained by OnDefaultDeviceEvent. Repeated added events
        /// store an id repeatedly, and each matching default event removes one occurrence.
        /// </summary>
        private readonly List<string> _addedDeviceIds = new();

        /// <inheritdoc cref="IClassicRedirectionService"/>
        public event EventHandler<ClassicRedirectionDeviceChangedEventArgs>? RedirectionDeviceChanged;

        /// <inheritdoc cref="IAudioDevicesInteropService"/>
        public event EventHandler<DeviceStateEventArgs>? DeviceStateEvent;

        /// <inheritdoc cref="IAudioDevicesInteropService"/>
        public event EventHandler<DeviceEventArgs>? DeviceAddedEvent;

        /// <inheritdoc cref="IAudioDevicesInteropService"/>
        public event EventHandler<DeviceEventArgs>? DeviceRemovedEvent;

        /// <summary>
        /// Constructor for FallbackDeviceHelper instances
        /// </summary>
        /// <param name="audioDevicesInformationService">The instance of the audio devices informations service</param>
        /// <param name="audioDevicesInteropService">The instance of the audio device interop service</param>
        /// <param name="sonarDeviceService">The instance of the audio device service</param>
        /// <param name="redirectionService">The instance of the classic redirection service</param>
        /// <param name="fallbackListManager">The instance of the fallback list manager service</param>
        /// <param name="logger">A logger instance</param>
        public FallbackDeviceHelper(
            IAudioDevicesInformationService audioDevicesInformationService,
            IAudioDevicesInteropService audioDevicesInteropService,
            ISonarDeviceService sonarDeviceService,
            IClassicRedirectionService redirectionService,
            IFallbackListManager fallbackListManager,
            ILogger logger)
        {
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            // This service is only used here to attach handlers, so it is checked but not stored.
            ArgumentNullException.ThrowIfNull(audioDevicesInteropService, nameof(audioDevicesInteropService));
            _sonarDeviceService = sonarDeviceService ?? throw new ArgumentNullException(nameof(sonarDeviceService));
            _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
            _fallbackListManager = fallbackListManager ?? throw new ArgumentNullException(nameof(fallbackListManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // From here on, events from both services reach subscribers through this helper's own
            // events.
            _redirectionService.DeviceChanged += OnRedirectionDeviceChanged;

            audioDevicesInteropService.DefaultDeviceEvent += OnDefaultDeviceEvent;
            audioDevicesInteropService.DeviceAddedEvent += OnDeviceAddedEvent;
            audioDevicesInteropService.DeviceStateEvent += OnDeviceStateEvent;
            audioDevicesInteropService.DeviceRemovedEvent += OnDeviceRemovedEvent;
        }

        /// <inheritdoc cref="IFallbackDeviceHelper"/>
        public AudioDevice? GetAudioDevice(string? id)
        {
            try
            {
                // A null or empty id short-circuits to null without querying the information
                // service.
                return String.IsNullOrEmpty(id) ? null : _audioDevicesInformationService.GetAudioDevice(id);
            }
            catch (Exception e)
            {
                // A failed lookup is logged and swallowed, so callers only see null.
                _logger.Warning(e, $"Cannot get audio device {id}");
            }

            return null;
        }

        /// <inheritdoc cref="IFallbackDeviceHelper"/>
        public bool IsActiveDevice(string? id) => _audioDevicesInformationService.GetActiveAudioDevice(id) != null;

        /// <inheritdoc cref="IFallbackDeviceHelper"/>
        public bool IsValidDevice(string? id)
        {
            AudioDevice? audioDevice = GetAudioDevice(id);

            // A device counts as valid only if it is found and its IsVad flag is false.
            return audioDevice != null && !audioDevice.IsVad;
        }

        /// <inheritdoc cref="IFallbackDeviceHelper"/>
        public IEnumerable<ExtendedFallbackDeviceData> GetExtendedFallbackDevices(DeviceRole role, bool onlyOnline)
        {
            // Throws ArgumentException for roles not listed in the manager's FallbackDeviceRoles.
            ValidateRole(role);

            // Starts from every fallback device of the role, including excluded and inactive ones,
            // with both flags cleared.
            List<ExtendedFallbackDeviceData> result =
                _fallbackListManager.
                    GetFallbackDevices(role).
                    Select(fallbackDevice => new ExtendedFallbackDeviceData(fallbackDevice, false, false)).
                    ToList();

            // With a single candidate, previous and next are the same device and both flags land
            // on it.
            FallbackDeviceData? previousDevice = GetPreviousAvailableFallbackDevice(role, onlyOnline);
            if (previousDevice != null)
            {
                // Matching is by Id, so if the list held two entries with one Id only the first
                // would be flagged.
                ExtendedFallbackDeviceData? foundDevice = result.Find(d => d.Id == previousDevice.Id);
                if (foundDevice != null)
                {
                    foundDevice.IsPrevious = true;
                }
            }

            FallbackDeviceData? nextDevice = GetNextAvailableFallbackDevice(role, onlyOnline);
            if (nextDevice != null)
            {
                ExtendedFallbackDeviceData? foundDevice = result.Find(d => d.Id == nextDevice.Id);
                if (foundDevice != null)
                {
                    foundDevice.IsNext = true;
                }
            }

            return result;
        }

        /// <inheritdoc cref="IFallbackDeviceHelper"/>
        public FallbackDeviceData? GetNextAvailableFallbackDevice(DeviceRole role, bool onlyOnline)
        {
            ValidateRole(role);

            // Returns null when no device passes the filters.
            return GetAvailableActiveDevices(role, onlyOnline).FirstOrDefault();
        }

        /// <inheritdoc cref="IFallbackDeviceHelper"/>
        public FallbackDeviceData? GetPreviousAvailableFallbackDevice(DeviceRole role, bool onlyOnline)
        {
            ValidateRole(role);

            return GetAvailableActiveDevices(role, onlyOnline).LastOrDefault();
        }

        /// <inheritdoc cref="IFallbackDeviceHelper"/>
        public void SetRedirectionDeviceId(DeviceRole role, string deviceId)
        {
            _redirectionService.SetDeviceId(role.ToRedirectionId(), deviceId);
        }

        /// <inheritdoc cref="IFallbackDeviceHelper"/>
        public string? GetCurrentRedirectionDeviceId(DeviceRole role) => _redirectionService.GetDeviceId(role.ToRedirectionId());

        private void OnDefaultDeviceEvent(object? sender, DefaultDeviceEventArgs e)
        {
            // Default-device events for ids not seen as recently added are ignored.
            if (_addedDeviceIds.Contains(e.DeviceID))
            {
                _sonarDeviceService.DefaultClassicDevices();
                _addedDeviceIds.Remove(e.DeviceID);
            }
        }

        private void OnDeviceAddedEvent(object? sender, DeviceEventArgs e)
        {
            // Devices that are missing, fail lookup or are flagged IsVad are neither recorded nor
            // forwarded.
            if (!IsValidDevice(e.DeviceID))
                return;

            _addedDeviceIds.Add(e.DeviceID);
            DeviceAddedEvent?.Invoke(sender, e);
        }

        private void OnDeviceStateEvent(object? sender, DeviceStateEventArgs e) => DeviceStateEvent?.Invoke(sender, e);

        private void OnDeviceRemovedEvent(object? sender, DeviceEventArgs e) => DeviceRemovedEvent?.Invoke(sender, e);

        private void OnRedirectionDeviceChanged(object? sender, ClassicRedirectionDeviceChangedEventArgs e) => RedirectionDeviceChanged?.Invoke(sender, e);

        private List<FallbackDeviceData> GetAvailableActiveDevices(DeviceRole role, bool onlyOnline)
        {
            List<FallbackDeviceData> result = new();

            List<FallbackDeviceData> activeNonExcludedFallbackDevices =
                GetActiveNotExcludedFallbackDevices(role, onlyOnline).ToList();

            // No candidates gives an empty list, so next and previous are both null.
            if (activeNonExcludedFallbackDevices.Count == 0)
                return result;

            // The current redirection target decides where the rotation starts.
            string? currentTargetDeviceId = _redirectionService.GetDeviceId(role.ToRedirectionId());

            FallbackDeviceData? currentTargetDevice =
                activeNonExcludedFallbackDevices.Find(x => x.Id == currentTargetDeviceId);

            // If the target is not among the candidates, or only one candidate exists, the
            // filtered list is returned unrotated, still containing the target in the
            // single-candidate case.
            if (currentTargetDevice == null || activeNonExcludedFallbackDevices.Count == 1)
                return activeNonExcludedFallbackDevices;

            int index = activeNonExcludedFallbackDevices.IndexOf(currentTargetDevice);

            // Example: candidates [A,B,C,D] with target B (index 1) give GetRange(2,2)=[C,D] plus
            // GetRange(0,1)=[A], so [C,D,A]; next is C, previous is A, and B itself is left out.
            // With the target last, the first range is empty.
            result = activeNonExcludedFallbackDevices.GetRange(index + 1, activeNonExcludedFallbackDevices.Count - (index + 1));
            result.AddRange(activeNonExcludedFallbackDevices.GetRange(0, index));
            return result;
        }

        private IEnumerable<FallbackDeviceData> GetActiveNotExcludedFallbackDevices(DeviceRole role, bool onlyOnline) =>
            _fallbackListManager.GetFallbackDevices(role).Where(device => !device.IsExcluded && device.IsActive && (!onlyOnline || IsOnline(device)));

        private static bool IsOnline(FallbackDeviceData deviceData) =>
            deviceData.IsActive && (!deviceData.IsSteelseriesWirelessSupported || deviceData.IsSteelseriesWirelessConnected);

        private void ValidateRole(DeviceRole role)
        {
            // Every public fallback query calls this first, so an unsupported role fails before
            // any list work.
            if (!_fallbackListManager.FallbackDeviceRoles.Contains(role))
            {
                throw new ArgumentException($"{role} is not a valid fallback role");
            }
        }
    }
}
