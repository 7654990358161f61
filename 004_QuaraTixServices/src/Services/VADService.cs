/*
 * Controls the Sonar virtual audio devices (VADs): which ones are enabled, which are set as
 * defaults, and the Stream VAD, which follows the current mode. Devices are looked up by role
 * through the information service and changed through the interop service, with each change run on
 * its own task. Enabling and default-setting wait for all tasks, but disabling does not. The
 * constructor subscribes to mode changes and applies the current mode immediately, so Stream VAD
 * state is set during construction. Register hooks device state events, so that Aux and ChatRender
 * state changes are saved to the setting repository and activation re-applies the classic
 * defaults.
 */
namespace QuaraTix.Services.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Logging;

    using Interfaces;

    using Interop.Services.Interfaces;
    using Interop.Services.Models;

    using Models.Analytics;
    using Models.AudioSettings;
    using Models.Modes;
    using SonarDevices;
    using SonarDevices.ConfigurationValidator;

    public class VADService : IVADService
    {
        /// <summary>
        /// Game, Chat and Media are the classic VADs that receive default roles. Aux and ChatRender
        /// are side VADs whose enabled state is kept in the setting repository.
        /// </summary>
        private static readonly DeviceRole[] _mainVads = { DeviceRole.Game, DeviceRole.Chat, DeviceRole.Media };
        private static readonly DeviceRole[] _sideVads = { DeviceRole.Aux, DeviceRole.ChatRender };

        /// <summary>
        /// Maps each classic role to the default role its device is set as.
        /// GetDefaultRoleChangeTasks is called only from DefaultClassicVADs, which passes only
        /// Game, Chat and Media devices, so the lookup always finds a key.
        /// </summary>
        private static readonly Dictionary<DeviceRole, DeviceDefaultRoles> _defaultRoleByDeviceRole = new Dictionary<DeviceRole, DeviceDefaultRoles>
        {
            { DeviceRole.Game, DeviceDefaultRoles.UserDefault },
            { DeviceRole.Chat, DeviceDefaultRoles.UserDefaultCommunication },
            { DeviceRole.Media, DeviceDefaultRoles.UserDefaultMultimedia }
        };

        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IAudioDevicesInteropService _audioDeviceInteropService;
        private readonly ILogger _logger;
        private readonly ISonarDeviceSettingRepository _deviceSettingRepository;
        private readonly IConfigurationValidatorFactory _configurationValidatorFactory;

        /// <summary>
        /// Tracks whether OnDeviceStateChanged is attached, so repeated Register or Unregister
        /// calls do not add or remove the handler twice.
        /// </summary>
        private bool _registered;

        /// <summary>
        /// Initializes a new instance of the <see cref="VADService"/> class.
        /// </summary>
        public VADService(IAudioDevicesInformationService audioDevicesInformationService,
            IAudioDevicesInteropService audioDeviceInteropService,
            IModeService modeService,
            IAnalyticsService analyticsService,
            ILogger logger,
            ISonarDeviceSettingRepository deviceSettingRepository,
            IConfigurationValidatorFactory configurationValidatorFactory)
        {
            _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _audioDeviceInteropService = audioDeviceInteropService ?? throw new ArgumentNullException(nameof(audioDeviceInteropService));
            if (modeService == null)
            {
                throw new ArgumentNullException(nameof(modeService));
            }

            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _deviceSettingRepository = deviceSettingRepository ?? throw new ArgumentNullException(nameof(deviceSettingRepository));
            _configurationValidatorFactory = configurationValidatorFactory ?? throw new ArgumentNullException(nameof(configurationValidatorFactory));
            modeService.ModeChanged += (_, e) => OnModeChange(e.ModeId);
            // Applies the current mode right away. This enables or disables the Stream VAD and
            // records an analytics event before the constructor returns.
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

        public bool AreEndpointsConfigured()
        {
            var devices = _audioDevicesInformationService.GetAudioDevices();

            // True when no classic VAD fails its validator; with no Game, Chat or Media device
            // present it also returns true. Side VADs are not checked.
            return !devices.Where(d => _mainVads.Contains(d.Role)).Any(d => !_configurationValidatorFactory.Create(d).IsValid());
        }

        /// <summary>
        /// Enables the classic Vads and disables the side Vads that are turned off
        /// </summary>
        public void SetupClassicVads()
        {
            using var operation = _logger.TimeAnalysis();
            var devices = _audioDevicesInformationService.GetAudioDevices();

            if (devices != null)
            {
                var vads = devices.Where(vad => _mainVads.Contains(vad.Role) || _sideVads.Contains(vad.Role)).ToList();

                var vadsToDisable = new List<AudioDevice>();
                // For each side role switched off in the repository, the first matching device
                // moves from the activation list to the disable list. For example, with Aux off
                // and ChatRender on, Game, Chat, Media and ChatRender are activated and Aux is
                // disabled.
                foreach (var role in _sideVads.Where(role => !_deviceSettingRepository.IsEnabled(role)))
                {
                    var device = vads.FirstOrDefault(v => v.Role == role);
                    if (device != null)
                    {
                        vadsToDisable.Add(device);
                        vads.Remove(device);
                    }
                }

                // Activation waits for all devices before the defaults are set below, which
                // matters because DefaultClassicVADs picks up only devices that are active.
                ActivateDevices(vads);
                DisableDevices(vadsToDisable);

                DefaultClassicVADs();
            }
        }

        /// <summary>
        /// Disables all VADs, including Stream VAD.
        /// </summary>
        public void DisableAllVads()
        {
            using var operation = _logger.TimeAnalysis();
            // Only currently active devices are fetched, so every active Sonar VAD, Stream
            // included, is disabled. Devices with role None are skipped with an error log.
            var devices = _audioDevicesInformationService.GetAudioDevices(state: State.Active);

            DisableDevices(devices);
        }

        /// <summary>
        /// Check if the device is enabled or not
        /// </summary>
        /// <param name="role">The role of the VAD.</param>
        /// <param name="dataFlow">The data flow of the VAD.</param>
        /// <returns>True if an active VAD with this role exists.</returns>
        public bool IsEnabled(DeviceRole role, DeviceDataFlow dataFlow)
        {
            if (role == DeviceRole.None)
            {
                throw new ArgumentException("Cannot get None VAD is enabled state", nameof(role));
            }

            // Filtered by data flow and active state, so a disabled device, or one with the other
            // data flow, counts as not enabled.
            var devices = _audioDevicesInformationService.GetAudioDevices(dataFlow, State.Active);

            if (devices == null || devices.Count == 0)
            {
                return false;
            }

            return devices.Where(device => device.Role == role).Any();
        }

        /// <summary>
        /// Enable/disable the VAD based on role
        /// </summary>
        /// <param name="role">The role of the VAD.</param>
        /// <param name="isEnabled">Whether the VAD is enabled.</param>
        public void SetEnabled(DeviceRole role, bool isEnabled)
        {
            using var operation = _logger.TimeAnalysis();
            // Every device with the role is affected, whatever its data flow; when no device
            // matches, the call does nothing.
            var devices = _audioDevicesInformationService.GetAudioDevices()?.FindAll(device => device.Role == role);

            if (devices == null || devices.Count == 0)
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
        /// Sets the default classic Vads
        /// </summary>
        public void DefaultClassicVADs()
        {
            using var operation = _logger.TimeAnalysis();
            // Game and Chat devices of any data flow are included, but Media only as its render
            // device, because && binds tighter than ||.
            var defaultDevices = _audioDevicesInformationService
                .GetAudioDevices(state: State.Active)
                ?.Where(device => device.Role == DeviceRole.Game ||
                                 device.Role == DeviceRole.Chat ||
                                 device.DataFlow == DeviceDataFlow.Render && device.Role == DeviceRole.Media).ToList();

            if (defaultDevices != null)
            {
                // Blocks until every default-role change has finished; an exception in any task
                // surfaces here wrapped in an AggregateException.
                Task.WaitAll(GetDefaultRoleChangeTasks(defaultDevices).ToArray());
            }
        }

        private void SetAudioDeviceAsDefault(string id, DeviceDefaultRoles defaultRole)
        {
            // These checks run inside Task.Run, so an empty id faults that task rather than
            // throwing straight to the caller.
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

        private void ActivateDevices(IReadOnlyCollection<AudioDevice> devices)
        {
            using var operation = _logger.TimeAnalysis();
            // Waits for every state change; exceptions from the tasks come back through
            // Task.WaitAll as an AggregateException.
            Task.WaitAll(GetVadStateChangeTasks(devices, true).ToArray());
        }

        private void DisableDevices(IReadOnlyCollection<AudioDevice> devices)
        {
            using var operation = _logger.TimeAnalysis();
            // The tasks are started but not waited on. This returns while devices may still be
            // switching off, and exceptions from those tasks are not raised here.
            foreach (var task in GetVadStateChangeTasks(devices, false))
            {
                task.ConfigureAwait(false);
            }
        }

        private List<Task> GetVadStateChangeTasks(IReadOnlyCollection<AudioDevice> devices, bool newStatus)
        {
            var tasks = new List<Task>();
            foreach (var device in devices)
            {
                // A device with role None is not a Sonar VAD; it is logged and left untouched
                // while the rest proceed.
                if (device.Role == DeviceRole.None)
                {
                    _logger.Error($"Tried to change state of a non-Sonar device");

                    continue;
                }

                // Since C# 5 each foreach iteration has its own variable, so every task captures
                // its own device.
                tasks.Add(Task.Run(() => SetAudioDeviceState(device.ID, newStatus)));
            }

            return tasks;
        }

        private List<Task> GetDefaultRoleChangeTasks(IReadOnlyCollection<AudioDevice> defaultDevices)
        {
            var tasks = new List<Task>();
            foreach (var device in defaultDevices)
            {
                tasks.Add(Task.Run(() => SetAudioDeviceAsDefault(device.ID, _defaultRoleByDeviceRole[device.Role])));
            }

            return tasks;
        }

        private void OnModeChange(ModeId modeId)
        {
            var state = State.Unknown;
            // Stream mode activates the Stream VAD and re-applies the classic defaults; any other
            // mode disables it. The analytics event records Active for Stream and Unknown
            // otherwise, always with an unknown data flow.
            if (modeId == ModeId.Stream)
            {
                state = State.Active;
                SetEnabled(DeviceRole.Stream, true);
                DefaultClassicVADs();
            }
            else
            {
                SetEnabled(DeviceRole.Stream, false);
            }

            TrackVadStateChangeEvent(DeviceRole.Stream, DeviceDataFlow.Unknown, state);
        }

        private void OnDeviceStateChanged(object sender, DeviceStateEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            var device = _audioDevicesInformationService.GetAudioDevice(e.DeviceID);

            if (device == null)
            {
                return;
            }

            var isActivated = e.State == State.Active;

            // Only side VADs react. Their new state is saved, so a later SetupClassicVads keeps or
            // disables them, and activation re-applies the classic defaults. Other roles are
            // ignored.
            switch (device.Role)
            {
                case DeviceRole.ChatRender:
                case DeviceRole.Aux:
                    _deviceSettingRepository.Enable(device.Role, isActivated);

                    if (isActivated)
                    {
                        DefaultClassicVADs();
                    }
                    break;
            }
        }

        private void TrackVadStateChangeEvent(DeviceRole vadRole, DeviceDataFlow dataFlow, State state)
        {
            // Builds an AudioDevice holding only role, data flow and state, which is all the
            // analytics event receives.
            var device = new AudioDevice
            {
                Role = vadRole,
                DataFlow = dataFlow,
                State = state
            };
            var analyticsEvent = AnalyticsEvent.CreateVadStateChangeEvent(device);
            _analyticsService.Track(analyticsEvent);
        }
    }
}
