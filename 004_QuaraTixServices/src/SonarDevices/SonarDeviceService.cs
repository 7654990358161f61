/*
 * Turns the virtual audio devices of each role on or off through the interop service and makes the
 * Media, Game and ChatRender devices the system defaults for their roles. Device lists come from
 * the information service, and each state or default change runs in its own Task.Run; enabling and
 * defaulting wait for all of their tasks. The constructor applies the current mode at once and
 * then follows later mode changes, which enable the Stream device and re-apply defaults only in
 * Stream mode. After Register, a state event for an Aux or ChatCapture device is stored in the
 * setting repository, so the next SetupClassicDevices keeps that side device off if it was last
 * turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Mode;
using QuaraTix.Models.Modes;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Mode;
using QuaraTix.Services.SonarDevices.ConfigurationValidator;
using QuaraTix.Services.SonarDevices.Repositories;

namespace QuaraTix.Services.SonarDevices
{
    public class SonarDeviceService : ISonarDeviceService
    {
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly Analytics.IAnalyticsService _analyticsService;
        private readonly IAudioDevicesInteropService _audioDeviceInteropService;
        private readonly ILogger _logger;
        private readonly ISonarDeviceSettingRepository _deviceSettingRepository;
        private readonly IConfigurationValidatorFactory _configurationValidatorFactory;

        /// <summary>
        /// Guards Register and Unregister so the handler is attached at most once and is only
        /// detached when attached.
        /// </summary>
        private bool _registered;

        /// <summary>
        /// Roles that SetupClassicDevices always switches on; AreEndpointsConfigured validates the
        /// Game and ChatRender devices among them.
        /// </summary>
        private static readonly DeviceRole[] _mainVads = new[] { DeviceRole.Media, DeviceRole.Game, DeviceRole.ChatRender };

        /// <summary>
        /// Roles that SetupClassicDevices switches on only when the setting repository reports them
        /// enabled.
        /// </summary>
        private static readonly DeviceRole[] _sideVads = new[] { DeviceRole.Aux, DeviceRole.ChatCapture };

        /// <summary>
        /// Default role given to each device role; GetDefaultRoleChangeTasks looks roles up here,
        /// so only these three roles can reach it without a KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<DeviceRole, DeviceDefaultRoles> _defaultRoleByDeviceRole = new()
        {
            { DeviceRole.Media, DeviceDefaultRoles.Multimedia },
            { DeviceRole.Game, DeviceDefaultRoles.Console },
            { DeviceRole.ChatRender, DeviceDefaultRoles.Communications }
        };

        public SonarDeviceService(
            IAudioDevicesInformationService audioDevicesInformationService,
            IAudioDevicesInteropService audioDeviceInteropService,
            IModeService modeService,
            Analytics.IAnalyticsService analyticsService,
            ILogger logger,
            ISonarDeviceSettingRepository deviceSettingRepository,
            IConfigurationValidatorFactory configurationValidatorFactory)
        {
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _audioDeviceInteropService = audioDeviceInteropService ?? throw new ArgumentNullException(nameof(audioDeviceInteropService));

            // modeService is not kept in a field, only used to subscribe and to read the current
            // mode, so it is checked on its own.
            if (modeService == null)
            {
                throw new ArgumentNullException(nameof(modeService));
            }

            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _deviceSettingRepository = deviceSettingRepository ?? throw new ArgumentNullException(nameof(deviceSettingRepository));
            _configurationValidatorFactory = configurationValidatorFactory ?? throw new ArgumentNullException(nameof(configurationValidatorFactory));

            // Comes after every field is assigned because OnModeChange uses the information,
            // interop, logger and analytics services.
            modeService.ModeChanged += (_, e) => OnModeChange(e.ModeId);
            OnModeChange(modeService.ModeId);
        }

        public void Register()
        {
            if (!_registered)
            {
                _audioDeviceInteropService.DeviceStateEvent += OnDeviceStateChanged;
                _registered = true;
            }
        }

        public void Unregister()
        {
            if (_registered)
            {
                _audioDeviceInteropService.DeviceStateEvent -= OnDeviceStateChanged;
                _registered = false;
            }
        }

        /// <summary>
        /// With no Game or ChatRender device present, All over the empty sequence returns true.
        /// </summary>
        public bool AreEndpointsConfigured()
        {
            // Media has no validator, so the factory would throw for it.
            var sonarDevices = _audioDevicesInformationService.GetAudioDevices()
                .Where(d => _mainVads.Contains(d.Role) && d.Role != DeviceRole.Media);

            return sonarDevices.All(d => _configurationValidatorFactory.Create(d).IsValid());
        }

        /// <summary>
        /// Example: if the repository reports Aux off and ChatCapture on, every Media, Game,
        /// ChatRender and ChatCapture device is activated, the Aux device is disabled, and then
        /// defaults are reapplied. Devices of other roles, such as Stream, are left as they are.
        /// </summary>
        public void SetupClassicDevices()
        {
            using var watch = _logger.TimeAnalysis();
            // "On" devices
            var devices = _audioDevicesInformationService.GetAudioDevices();

            if (devices == null)
            {
                return;
            }

            // Takes main and side devices in any state; the loop below moves disabled side roles
            // out of this list.
            var devicesToEnable = devices.Where(vad => _mainVads.Contains(vad.Role) || _sideVads.Contains(vad.Role)).ToList();
            var devicesToDisable = new List<AudioDevice>();

            // "Off" devices
            foreach (var role in _sideVads.Where(role => !_deviceSettingRepository.IsEnabled(role)))
            {
                // Only the first device of each disabled role is moved; any further device of that
                // role stays in the enable list.
                var device = devicesToEnable.FirstOrDefault(v => v.Role == role);

                if (device != null)
                {
                    devicesToDisable.Add(device);
                    devicesToEnable.Remove(device);
                }
            }

            // Activation waits for its tasks before defaults are set, which matters because
            // DefaultClassicDevices only picks devices in the Active state.
            ActivateDevices(devicesToEnable);
            DisableDevices(devicesToDisable);
            DefaultClassicDevices();
        }
        public void DisableAllDevices()
        {
            using var watch = _logger.TimeAnalysis();
            // Only active devices are fetched, so devices already off are not sent another state
            // change.
            var devices = _audioDevicesInformationService.GetAudioDevices(state: State.Active);
            DisableDevices(devices);
        }

        /// <summary>
        /// Example: Game with Render returns true only when an active render device has the Game
        /// role; a null or empty device list gives false.
        /// </summary>
        public bool IsEnabled(DeviceRole role, DeviceDataFlow dataFlow)
        {
            if (role == DeviceRole.None)
            {
                throw new ArgumentException("Cannot get None VAD is enabled state", nameof(role));
            }

            var devices = _audioDevicesInformationService
                .GetAudioDevices(deviceDataFlow: dataFlow, state: State.Active);
            if (devices == null || devices.Count == 0)
            {
                return false;
            }

            return devices.Where(device => device.Role == role).Any();
        }

        public void SetEnabled(DeviceRole role, bool isEnabled)
        {
            using var watch = _logger.TimeAnalysis();
            // Devices in every state are taken so a disabled one can be turned back on; a null
            // list or no matching role leaves everything unchanged.
            var devices = _audioDevicesInformationService.GetAudioDevices()?.FindAll(device => device.Role == role);
            if (devices is not { Count: > 0 })
            {
                return;
            }

            if (isEnabled)
            {
                ActivateDevices(devices);
            }
            else
            {
                DisableDevices(devices);
            }
        }

        /// <summary>
        /// Media and Game devices are kept for either data flow, ChatRender only for render.
        /// WaitAll returns once every default is set, and throws an AggregateException if any task
        /// failed.
        /// </summary>
        public void DefaultClassicDevices()
        {
            using var watch = _logger.TimeAnalysis();

            var devices = _audioDevicesInformationService.GetAudioDevices(state: State.Active)?.Where(device =>
                device.Role is DeviceRole.Media or DeviceRole.Game ||
                (device.DataFlow == DeviceDataFlow.Render && device.Role == DeviceRole.ChatRender)).ToList();
            if (devices != null)
            {
                var tasks = GetDefaultRoleChangeTasks(devices);
                Task.WaitAll(tasks.ToArray());
            }
        }

        /// <summary>
        /// Rejects a missing id before the interop call; when run inside Task.Run, the exception
        /// surfaces through the task.
        /// </summary>
        private void SetAudioDeviceAsDefault(string id, DeviceDefaultRoles defaultRole)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Can't be null or empty", nameof(id));
            }

            _audioDeviceInteropService.SetAudioDeviceAsDefault(id, defaultRole);
        }

        private void SetAudioDeviceState(string id, bool isEnabled)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Can't be null or empty", nameof(id));
            }

            _audioDeviceInteropService.SetDeviceState(id, isEnabled);
        }

        /// <summary>
        /// Blocks the caller until every state change task has finished.
        /// </summary>
        private void ActivateDevices(IReadOnlyCollection<AudioDevice> devices)
        {
            using var watch = _logger.TimeAnalysis();
            var tasks = GetVadStateChangeTasks(devices, true);
            Task.WaitAll(tasks.ToArray());
        }

        /// <summary>
        /// Disable VAD devices on the audio stack.
        /// </summary>
        private void DisableDevices(IReadOnlyCollection<AudioDevice> devices)
        {
            using var watch = _logger.TimeAnalysis();
            var tasks = GetVadStateChangeTasks(devices, false);
            foreach (var task in tasks)
            {
                task.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Devices with role None are logged and skipped; every other device gets one task that
        /// sets its state by ID.
        /// </summary>
        private List<Task> GetVadStateChangeTasks(IReadOnlyCollection<AudioDevice> devices, bool newStatus)
        {
            var tasks = new List<Task>();
            foreach (var device in devices)
            {
                if (device.Role == DeviceRole.None)
                {
                    _logger.Error("Tried to change state of a non-Sonar device");
                    continue;
                }

                Task task = Task.Run(() => { SetAudioDeviceState(device.ID, newStatus); });
                tasks.Add(task);
            }

            return tasks;
        }

        /// <summary>
        /// The dictionary lookup happens inside the task, so a role outside the map fails that task
        /// rather than this loop.
        /// </summary>
        private List<Task> GetDefaultRoleChangeTasks(IReadOnlyCollection<AudioDevice> devices)
        {
            var tasks = new List<Task>();
            foreach (var device in devices)
            {
                Task task = Task.Run(() =>
                {
                    SetAudioDeviceAsDefault(device.ID, _defaultRoleByDeviceRole[device.Role]);
                });

                tasks.Add(task);
            }

            return tasks;
        }

        /// <summary>
        /// Stream mode turns the Stream device on and then reapplies defaults; any other mode turns
        /// it off. Either way, one analytics event records the Stream capture state.
        /// </summary>
        private void OnModeChange(ModeId modeId)
        {
            var vadState = State.Disabled;

            switch (modeId)
            {
                case ModeId.Stream:
                    vadState = State.Active;
                    SetEnabled(DeviceRole.Stream, true);
                    DefaultClassicDevices();
                    break;
                default:
                    SetEnabled(DeviceRole.Stream, false);
                    break;
            }

            TrackVadStateChangeEvent(DeviceRole.Stream, DeviceDataFlow.Capture, vadState);
        }

        /// <summary>
        /// Only reached while registered; devices of roles other than ChatCapture and Aux are
        /// ignored.
        /// </summary>
        private void OnDeviceStateChanged(object sender, Interop.Services.Models.DeviceStateEventArgs e)
        {
            if (e is null)
            {
                return;
            }
            var device = _audioDevicesInformationService.GetAudioDevice(e.DeviceID);

            if (device is null)
            {
                return;
            }

            var isEnabled = e.State == State.Active;
            switch (device.Role)
            {
                case DeviceRole.ChatCapture:
                case DeviceRole.Aux:
                    // set setting in database
                    _deviceSettingRepository.Enable(device.Role, isEnabled);
                    // Only activation reapplies defaults; turning a side device off just stores
                    // the setting.
                    if (isEnabled)
                    {
                        DefaultClassicDevices();
                    }

                    break;
            }
        }

        /// <summary>
        /// Builds an AudioDevice with only role, flow and state set, used solely to create the
        /// analytics event.
        /// </summary>
        private void TrackVadStateChangeEvent(DeviceRole vadRole, DeviceDataFlow dataFlow, State state)
        {
            var vad = new AudioDevice
            {
                Role = vadRole,
                DataFlow = dataFlow,
                State = state
            };

            var analyticsEvent = Models.Analytics.AnalyticsEvent.CreateVadStateChangeEvent(vad);
            _analyticsService.Track(analyticsEvent);
        }
    }
}
