/*
 * Keeps the volume and mute of each render device whose role is in _validRoles in line with the
 * current mode, using two separate sets of values. Classic mode drives the devices' own OS volume
 * and mute. Stream mode pins the devices at Constants.Volume.Max and unmuted, and applies per-role
 * values through the stream redirection service for the Stream and Monitoring ids. Register
 * collects the active devices, records their mute states, subscribes to device volume changes and
 * mode changes, and applies the current mode right away; Unregister removes the subscriptions and
 * clears the device list. Volume setters clamp to 0..1, and all setters check the mode, write both
 * the live service and the volume repository, and return a VolumeInfo describing the affected
 * entries. Master values are kept apart from the roles, in ClassicMasterVolume and
 * _streamerMasterVolumes; OS-side changes and mode switches are pushed to the websocket client,
 * while calls into the setters raise the C# events instead.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Services.Utils;
using QuaraTix.Services.Constants;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.Volume.Repository;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using QuaraTix.Models.Volumes;
using QuaraTix.Models.Modes;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Models.Events.Mode;
using QuaraTix.Models.Events.Volume;
using QuaraTix.Models.Events.AudioDeviceVolume;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.GGWebSocket.Sockets.Models;

namespace QuaraTix.Services.SonarDevices
{
    /// <summary>
    /// The per-role state lives in the device service (Classic) or the redirection service
    /// (Stream), with the repository as the stored copy; this class itself holds only the master
    /// volumes, the device list and the last seen mute per device.
    /// </summary>
    public class VadVolumeService : IVadVolumeService
    {
        #region Fields
        private readonly IAudioDevicesInteropService _audioDevicesInteropService;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;
        private readonly IStreamRedirectionService _streamRedirectionService;
        private readonly IVolumeRepository _volumeRepository;
        private readonly IRedirectionService _redirectionService;
        private readonly ILogger _logger;
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;

        /// <summary>
        /// Roles this service manages; Register keeps only devices with one of these roles, and the
        /// getters build one entry per role.
        /// </summary>
        private static readonly DeviceRole[] _validRoles = new[]
        {
            DeviceRole.CG,
            DeviceRole.Media,
            DeviceRole.Chat,
            DeviceRole.HRTF,
            DeviceRole.Aux
        };

        /// <summary>
        /// Every valid role except Chat; only these feed master volume and master mute, so a Chat
        /// change never moves a master value.
        /// </summary>
        private static readonly DeviceRole[] _masterRoles = new[]
        {
            DeviceRole.CG,
            DeviceRole.Media,
            DeviceRole.HRTF,
            DeviceRole.Aux
        };

        /// <summary>
        /// The two redirection ids, each with its own per-role volumes and its own master volume in
        /// Stream mode.
        /// </summary>
        private static readonly StreamRedirectionId[] _streamRedirectionIds = new[]
        {
            StreamRedirectionId.Stream,
            StreamRedirectionId.Monitoring
        };

        /// <summary>
        /// Last known mute per device, seeded in Register; VolumeChanged compares against it so a
        /// Classic mute event is raised only when the OS mute actually flips.
        /// </summary>
        private readonly Dictionary<AudioDevice, bool> _currentVadMuteState = new();
        /// <summary>
        /// Stream-mode master per redirection id, separate from the per-role values: seeded in the
        /// constructor, only raised by SetStreamingVolume, and replaced by SetStreamerMasterVolume.
        /// </summary>
        private readonly Dictionary<StreamRedirectionId, float> _streamerMasterVolumes = new();
        /// <summary>
        /// Filled by Register and emptied by Unregister; GetDeviceFromRole takes the first match,
        /// so with two devices of one role only the first is used.
        /// </summary>
        private readonly List<AudioDevice> _vads = new();
        /// <summary>
        /// Taken only by SetStreamerMasterVolume, SetClassicMasterVolume and SetClassicVolume,
        /// which read a master value and then write it; the other methods run without it.
        /// </summary>
        private readonly object _lock = new();
        /// <summary>
        /// Makes Register and Unregister no-ops when repeated, gates the Classic methods through
        /// CheckRegistrationStatus and decides whether mode application pushes to the client.
        /// </summary>
        private bool _registered = false;
        #endregion

        #region Constructors
        /// <summary>
        /// All seven dependencies are required; a null throws ArgumentNullException before any
        /// state is built.
        /// </summary>
        public VadVolumeService(
            IAudioDevicesInformationService audioDevicesInformationService,
            IAudioDevicesInteropService audioDevicesInteropService,
            IStreamRedirectionService streamRedirectionService,
            IVolumeRepository volumeRepository,
            IRedirectionService redirectionService,
            IWebSocketConnectionManager webSocketConnectionManager,
            ILogger logger)
        {
            _audioDevicesInformationService = audioDevicesInformationService ??
                throw new ArgumentNullException(nameof(audioDevicesInformationService));;
            _audioDevicesInteropService = audioDevicesInteropService ??
                throw new ArgumentNullException(nameof(audioDevicesInteropService));
            _streamRedirectionService = streamRedirectionService ??
                throw new ArgumentNullException(nameof(streamRedirectionService));
            _volumeRepository = volumeRepository ??
                throw new ArgumentNullException(nameof(volumeRepository));
            _redirectionService = redirectionService ??
                throw new ArgumentNullException(nameof(redirectionService));
            _webSocketConnectionManager = webSocketConnectionManager ??
                throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _logger = logger ??
                throw new ArgumentNullException(nameof(logger));
            
            // Must run before Register, because Register can apply Stream mode and the getters
            // index this dictionary by id.
            foreach (var id in _streamRedirectionIds)
            {
                // Each id starts at the loudest stored master-role volume, e.g. CG 0.4, Media 0.7,
                // HRTF 0.2, Aux 0.5 gives 0.7; Chat is not considered.
                _streamerMasterVolumes[id] = _masterRoles.Select(role => _volumeRepository.GetStreamVolume(id, role)).Max();
            }

            // Registered on construction so that the mode change subscription is in place from the start
            Register();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Starts at 0 and is set from the device volumes in ApplyClassicParams; after that, role
        /// changes only raise it and SetClassicMasterVolume replaces it.
        /// </summary>
        public float ClassicMasterVolume { get; protected set; }
        /// <summary>
        /// Read through to the redirection service each time, so ValidateMode and VolumeChanged
        /// always see the live mode.
        /// </summary>
        public ModeId ModeId => _redirectionService.ModeId;
        #endregion

        #region Events
        /// <summary>
        /// Raised by SetStreamingVolume and SetStreamingMute for one role; passing needNotify false
        /// suppresses it.
        /// </summary>
        public event EventHandler<StreamVolumeChangedEventArgs>? StreamVolumeChangedEvent;
        /// <summary>
        /// Raised by the role setters when the master changes, and by the master setters unless
        /// needNotify is false.
        /// </summary>
        public event EventHandler<StreamMasterVolumeChangedEventArgs>? StreamMasterVolumeChangedEvent;
        /// <summary>
        /// Raised for mute changes only, by SetClassicMute and by VolumeChanged when an OS mute
        /// flips; volume changes do not raise it.
        /// </summary>
        public event EventHandler<ClassicVolumeChangedEventArgs>? ClassicVolumeChangedEvent;

        /// <summary>
        /// Raised after a mode change has been processed and volumes applied.
        /// Subscribers should expect the new mode and its corresponding volume state to be active when this fires.
        /// Do not apply volume or redirection changes in response to this event — that would create a feedback loop.
        /// </summary>
        public event EventHandler<ModeChangedEventArgs>? ModeChanged;
        #endregion

        #region Get Current Volume Settings
        /// <summary>
        /// Gets the current streamer mode volume settings
        /// </summary>
        /// <returns></returns>
        public VolumeInfo GetStreamerVolumeSettings()
        {
            using var analysis = _logger.TimeAnalysis();

            // Unlike the Classic getter this does not check registration, so it also works before
            // Register and after Unregister.
            var volumeInfo = new VolumeInfo();
            // Master first so consumers can update master correctly in event receiver
            foreach (var id in _streamRedirectionIds)
            {
                // Master mute is true only when every master role for this id is muted in the
                // redirection service.
                volumeInfo.Masters.Stream.Add(id, new VolumeSettings
                {
                    Volume = _streamerMasterVolumes[id], // Don't use GetStreamer method, only use dictionary value as it may have notify off, always set 1:1 on GetStreamerVolumeSettings first
                    Muted = GetStreamerMasterMute(id)
                });
                foreach (var role in _validRoles)
                {
                    // The role entry is created on the first id and reused on the second, so each
                    // role ends up with both a Stream and a Monitoring entry.
                    if (!volumeInfo.Devices.TryGetValue(role, out var redirectionVolumes))
                    {
                        volumeInfo.Devices.Add(role, new RedirectionVolumes());
                    }
                    // Per-role values are read live from the redirection service, not from the
                    // repository.
                    volumeInfo.Devices[role].Stream.Add(id, GetVolumeSetting(id, role));
                }
            }
            return volumeInfo;
        }

        /// <summary>
        /// Gets the current classic mode volume settings
        /// </summary>
        /// <returns></returns>
        public VolumeInfo GetClassicVolumeSettings()
        {
            using var analysis = _logger.TimeAnalysis();
            // Throws InvalidOperationException when unregistered, because the values below are
            // read from the devices in _vads.
            CheckRegistrationStatus();
            var volumeInfo = new VolumeInfo();

            volumeInfo.Masters.Classic = new VolumeSettings
            {
                Volume = ClassicMasterVolume,
                Muted = GetClassicMasterMute()
            };

            // A role with no device in _vads comes back as volume 0 and unmuted, with a warning
            // logged by each getter.
            foreach (var role in _validRoles)
            {
                volumeInfo.Devices[role] = new RedirectionVolumes
                {
                    Classic = new VolumeSettings
                    {
                        Volume = GetClassicVolume(role),
                        Muted = GetClassicMute(role)
                    }
                };
            }

            return volumeInfo;
        }
        #endregion

        #region Register and Unregister to change of Volume from OS
        /// <summary>
        /// Called when mode is changed.
        /// Initializes state to handle mode functionality.
        /// </summary>
        public void Register()
        {
            using var analysis = _logger.TimeAnalysis();
            // A second Register without Unregister in between would subscribe twice and add the
            // devices twice, so it returns early.
            if (_registered) { return; }
            // Only active render devices with a managed role are kept; the query runs once here,
            // so devices that appear later are not picked up until the next Register.
            var vads = _audioDevicesInformationService
                .GetAudioDevices(flow: DeviceDataFlow.Render, active: true, systemDefault: false)
                .Where(x => _validRoles.Contains(x.Role));

            _audioDevicesInteropService.VolumeChanged += VolumeChanged;

            foreach (var vad in vads)
            {
                _vads.Add(vad);
                // Records the mute at registration time so the first OS change can be compared;
                // Dictionary.Add throws if an equal device is already a key.
                _currentVadMuteState.Add(vad, _audioDevicesInteropService.GetDeviceMute(vad));
            }

            // Applies the current mode once while _registered is still false, so
            // ApplyClassicParams and ApplyStreamParams skip their push to the client; ModeChanged
            // is still raised.
            ModeChangedEventHandler(this, new ModeChangedEventArgs(_redirectionService.ModeId));

            // Subscribed only after the first apply, so later mode switches reach the handler
            // through the redirection service.
            _redirectionService.ModeChanged += ModeChangedEventHandler;

            _registered = true;
        }

        /// <summary>
        /// Called when mode is changed.
        /// Cleans up state used to handle mode functionality.
        /// </summary>
        public void Unregister()
        {
            using var analysis = _logger.TimeAnalysis();
            if (!_registered) { return; }
            // Removes both subscriptions before clearing state, so a late volume event doesn't
            // look up a half-emptied list.
            _redirectionService.ModeChanged -= ModeChangedEventHandler;
            _audioDevicesInteropService.VolumeChanged -= VolumeChanged;
            // _currentVadMuteState is cleared along with _vads, so Register after Unregister
            // starts from fresh entries.
            _currentVadMuteState.Clear();
            _vads.Clear();
            _registered = false;
        }

        /// <summary>
        /// Called when a processed volume from the native service have changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VolumeChanged(object? sender, AudioDeviceVolumeEventArgs? e)
        {
            // A null event is ignored.
            if (e is null)
            {
                return;
            }

            try
            {
                // Events for any device not registered here find no match and are ignored.
                var vad = _vads.FirstOrDefault(x => x.ID == e.Id);

                if (vad is { })
                {
                    var volumeInfo = new VolumeInfo();
                    
                    // The mode is read at event time, so the same OS change is handled differently
                    // depending on the live mode.
                    if (_redirectionService.ModeId is ModeId.Classic)
                    {
                        // The OS change is mirrored into the repository, so ApplyClassicParams
                        // restores it after a switch to Stream and back.
                        _volumeRepository.SetClassicVolume(vad.Role, e.MasterVolume);
                        _volumeRepository.SetClassicMute(vad.Role, e.Muted);

                        // Keep ClassicMasterVolume in sync so that GetClassicMasterMute() reads the correct value.
                        // The incoming event is already processed to represent a master volume using the roles.
                        // this only lets master go up, never down
                        if (ClassicMasterVolume < e.MasterVolume)
                        {
                            ClassicMasterVolume = e.MasterVolume;
                        }

                        // FirstOrDefault on the dictionary yields a pair with a null Key when the
                        // device is missing, which the next check filters out.
                        var vadState = _currentVadMuteState.FirstOrDefault(x => x.Key == vad);
                        if ((vadState.Key is { }) && (vadState.Value != e.Muted))
                        {
                            // Raised only when the mute differs from the recorded state; a
                            // volume-only change sends data to the client but raises no event.
                            ClassicVolumeChangedEvent?.Invoke(this, new ClassicVolumeChangedEventArgs(
                                ActionType.Mute,
                                vad.Role,
                                new VolumeSetting
                                {
                                    Role = vad.Role,
                                    Muted = e.Muted
                                }
                            ));

                            // The recorded state is updated after raising, so the same mute
                            // reported again produces no second event.
                            _currentVadMuteState[vadState.Key] = e.Muted;
                        }

                        // Master mute is recomputed from the devices, so one device unmuting makes
                        // the master unmuted.
                        volumeInfo.Masters.Classic = new VolumeSettings
                        {
                            Volume = ClassicMasterVolume,
                            Muted = GetClassicMasterMute()
                        };

                        // Use the data from the e parameter itself to ensure consistent data
                        volumeInfo.Devices.Add(vad.Role, new()
                        {
                            Classic = new VolumeSettings
                            {
                                Volume = e.MasterVolume,
                                Muted = e.Muted
                            }
                        });
                    }
                    else
                    {
                        // reply to client with valid data so that propagates to chatmix etc
                        // always overwrite
                        _audioDevicesInteropService.SetDeviceVolume(vad, Constants.Volume.Max);
                        // Pinning the device and resending the full Stream snapshot means an
                        // OS-side change is undone and the client gets the values that are
                        // actually in effect.
                        _audioDevicesInteropService.SetDeviceMute(vad, false);
                        // Replaces the empty VolumeInfo with the complete Stream settings for both
                        // ids.
                        volumeInfo = GetStreamerVolumeSettings();
                    }

                    // Sent in both modes; any exception in this handler is logged at Debug level
                    // and not rethrown.
                    SendVolumeDataToClient(volumeInfo);
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "There was an error trying to apply audio parameters settings");
            }
        }

        /// <summary>
        /// Fired after mode has been changed to apply changes to volume
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ModeChangedEventHandler(object? sender, ModeChangedEventArgs e)
        {
            try
            {
                // Only Classic and Stream have handling; any other id is logged and no volumes
                // change.
                switch (e.ModeId)
                {
                    case ModeId.Classic:
                    {
                        ApplyClassicParams();
                        break;
                    }
                    case ModeId.Stream:
                    {
                        ApplyStreamParams();
                        break;
                    }
                    default:
                    {
                        _logger.Debug($"There was an error the mode {e.ModeId} is unknown");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "There was an error trying to apply volume changes");
            }
            finally
            {
                // In finally so ModeChanged fires even when applying threw or the mode was
                // unknown, always carrying the requested mode id.
                ModeChanged?.Invoke(this, new ModeChangedEventArgs(e.ModeId));
            }
        }

        /// <summary>
        /// Devices are pinned at Constants.Volume.Max and unmuted, then each role's Stream and
        /// Monitoring volume and mute are restored from the repository into the redirection
        /// service; _streamerMasterVolumes is left as it is.
        /// </summary>
        private void ApplyStreamParams()
        {
            foreach (var vad in _vads)
            {
                _audioDevicesInteropService.SetDeviceVolume(vad, Constants.Volume.Max);
                _audioDevicesInteropService.SetDeviceMute(vad, false);

                // restore from repository instead of overriding with max
                _streamRedirectionService.SetVolume(StreamRedirectionId.Stream, vad.Role, _volumeRepository.GetStreamVolume(StreamRedirectionId.Stream, vad.Role));
                _streamRedirectionService.SetMute(StreamRedirectionId.Stream, vad.Role, _volumeRepository.GetStreamMute(StreamRedirectionId.Stream, vad.Role));

                _streamRedirectionService.SetVolume(StreamRedirectionId.Monitoring, vad.Role, _volumeRepository.GetStreamVolume(StreamRedirectionId.Monitoring, vad.Role));
                _streamRedirectionService.SetMute(StreamRedirectionId.Monitoring, vad.Role, _volumeRepository.GetStreamMute(StreamRedirectionId.Monitoring, vad.Role));
            }

            // Skipped during the first apply from Register, when _registered is still false.
            if (_registered)
            {
                SendVolumeDataToClient(GetStreamerVolumeSettings());
            }
        }

        /// <summary>
        /// Gets a VolumeSetting object for a specified device id and role
        /// </summary>
        /// <param name="id"></param>
        /// <param name="role"></param>
        /// <returns></returns>
        private VolumeSettings GetVolumeSetting(StreamRedirectionId id, DeviceRole role)
        {
            // Both values come live from the redirection service.
            return new VolumeSettings
            {
                Volume = GetStreamingVolume(id, role),
                Muted = GetStreamingMute(id, role)
            };
        }
        #endregion

        #region Set Streaming Volume Values
        /// <summary>
        /// Sets volume of a specified stream redirection id and role
        /// </summary>
        /// <param name="id"></param>
        /// <param name="role"></param>
        /// <param name="volume"></param>
        /// <returns></returns>
        public VolumeInfo SetStreamingVolume(StreamRedirectionId id, DeviceRole role, float volume, bool needNotify = true)
        {
            using var analysis = _logger.TimeAnalysis();

            // Throws InvalidOperationException outside Stream mode, before anything is written.
            ValidateMode(ModeId.Stream);
            // The master is read before the change so the comparison below uses the old value.
            var masterVolume = _streamerMasterVolumes[id];
            // Out-of-range input is clamped, e.g. 1.3 becomes 1.0 and -0.2 becomes 0.
            var newVolume = Clamp(volume);
            _streamRedirectionService.SetVolume(id, role, newVolume);
            _volumeRepository.SetStreamVolume(id, role, newVolume);
            // needNotify only controls this role event; the master event below is raised whenever
            // the master changes.
            if (needNotify)
            {
                StreamVolumeChangedEvent?.Invoke(this,
                    new StreamVolumeChangedEventArgs(ActionType.Volume, role, id,
                        new VolumeSetting
                        {
                            Id = id,
                            Role = role,
                            Volume = GetStreamingVolume(id, role),
                            Muted = GetStreamingMute(id, role),
                        }));
            }

            var volumeInfo = new VolumeInfo();
            // The master only rises: with master 0.6, setting Media to 0.8 lifts it to 0.8 and
            // raises the master event, while setting Media to 0.3 leaves 0.6 and returns no master
            // entry.
            if (role != DeviceRole.Chat && newVolume > masterVolume) // Chat does not affect master value
            {
                volumeInfo.Masters.Stream[id] = new VolumeSettings
                {
                    Volume = newVolume,
                    Muted = GetStreamerMasterMute(id)
                };

                _streamerMasterVolumes[id] = newVolume;

                StreamMasterVolumeChangedEvent?.Invoke(this,
                    new StreamMasterVolumeChangedEventArgs(
                        ActionType.Volume,
                        id,
                        new VolumeSetting
                        {
                            Id = id,
                            Volume = GetStreamerMasterVolume(id),
                            Muted = GetStreamerMasterMute(id),
                        }));
            }

            // Use the data directly for consistency
            // GetStreamingVolume etc could change between making info and returning
            volumeInfo.Devices[role] = new();
            // The role entry carries the volume argument as it was passed, with mute read from the
            // service.
            volumeInfo.Devices[role].Stream[id] = new() { Volume = volume, Muted = _streamRedirectionService.GetMute(id, role) };

            return volumeInfo;
        }

        /// <summary>
        /// Sets the mute state of a specified stream redirection id and role
        /// </summary>
        /// <param name="id"></param>
        /// <param name="role"></param>
        /// <param name="mute"></param>
        /// <returns></returns>
        public VolumeInfo SetStreamingMute(StreamRedirectionId id, DeviceRole role, bool mute, bool needNotify = true)
        {
            using var analysis = _logger.TimeAnalysis();

            ValidateMode(ModeId.Stream);
            // Master mute is taken before the change so a flip can be detected after it.
            var prev = GetStreamerMasterMute(id);
            var volumeInfo = new VolumeInfo();

            _streamRedirectionService.SetMute(id, role, mute);
            _volumeRepository.SetStreamMute(id, role, mute);
            volumeInfo.Devices[role] = new();
            volumeInfo.Devices[role].Stream[id] = new() { Muted = mute, Volume = _streamRedirectionService.GetVolume(id, role) };

            var now = GetStreamerMasterMute(id);
            // Master mute means all master roles are muted, so it flips only when this change
            // completes or breaks that set, e.g. muting Aux while CG, Media and HRTF are muted
            // turns it true; Chat never flips it.
            if (now != prev)
            {
                // A master entry is added only on a flip; otherwise the result holds just the
                // role.
                volumeInfo.Masters.Stream[id] = new VolumeSettings
                {
                    Muted = now,
                    Volume = _streamerMasterVolumes[id],
                };

                // The master event is raised on a flip whatever needNotify is, and before the role
                // event.
                StreamMasterVolumeChangedEvent?.Invoke(this,
                    new StreamMasterVolumeChangedEventArgs(ActionType.Mute, id,
                        new VolumeSetting
                        {
                            Id = id,
                            Volume = GetStreamerMasterVolume(id),
                            Muted = GetStreamerMasterMute(id),
                        }));
            }

            if (needNotify)
            {
                StreamVolumeChangedEvent?.Invoke(this,
                    new StreamVolumeChangedEventArgs(ActionType.Mute, role, id,
                        new VolumeSetting
                        {
                            Id = id,
                            Role = role,
                            Volume = GetStreamingVolume(id, role),
                            Muted = GetStreamingMute(id, role),
                        }));
            }
            return volumeInfo;
        }

        /// <summary>
        /// Sets volume of a specified stream redirection id
        /// across all (excluding Chat) roles
        /// </summary>
        /// <param name="id"></param>
        /// <param name="volume"></param>
        /// <returns></returns>
        public VolumeInfo SetStreamerMasterVolume(StreamRedirectionId id, float volume, bool needNotify = true)
        {
            using var analysis = _logger.TimeAnalysis();

            ValidateMode(ModeId.Stream);
            var volumeInfo = new VolumeInfo();
            // The lock keeps the read of the old master, the dictionary write and the role
            // rescaling together against the other locked setters.
            lock (_lock)
            {
                var clamped = Clamp(volume);
                // The old master is needed as the divisor for each role's share.
                var prev = _streamerMasterVolumes[id];
                _streamerMasterVolumes[id] = clamped;

                volumeInfo.Masters.Stream[id] = new VolumeSettings
                {
                    Volume = clamped,
                    Muted = GetStreamerMasterMute(id)
                };

                foreach (var role in _masterRoles)
                {
                    var currentVolume = _streamRedirectionService.GetVolume(id, role);
                    // Each master role keeps its ratio to the master: old master 0.8, role 0.4 and
                    // new master 0.5 give 0.4 / 0.8 * 0.5 = 0.25; when the old master is about 0
                    // the ratio is 1, so every role takes the new master value.
                    var percentage = !Services.Utils.Math.AlmostEqual(prev, 0) ? currentVolume / prev : 1f;
                    var newVolume = clamped * percentage;
                    // Chat is not in _masterRoles and keeps its volume.
                    _streamRedirectionService.SetVolume(id, role, newVolume);
                    _volumeRepository.SetStreamVolume(id, role, newVolume);

                    // Each master role gets a fresh entry holding the id just set.
                    volumeInfo.Devices[role] = new();
                    volumeInfo.Devices[role].Stream[id] = new() { Volume = newVolume, Muted = _streamRedirectionService.GetMute(id, role) };
                }

                if (needNotify)
                {
                    StreamMasterVolumeChangedEvent?.Invoke(this,
                        new StreamMasterVolumeChangedEventArgs(
                            ActionType.Volume,
                            id,
                            new VolumeSetting
                            {
                                Id = id,
                                Volume = GetStreamerMasterVolume(id),
                                Muted = GetStreamerMasterMute(id),
                            }));
                }
            }

            return volumeInfo;
        }

        /// <summary>
        /// Sets mute state of a specified stream redirection id
        /// across all (excluding Chat) roles
        /// </summary>
        /// <param name="id"></param>
        /// <param name="mute"></param>
        /// <returns></returns>
        public VolumeInfo SetStreamerMasterMute(StreamRedirectionId id, bool mute, bool needNotify = true)
        {
            using var analysis = _logger.TimeAnalysis();

            ValidateMode(ModeId.Stream);
            var volumeInfo = new VolumeInfo();
            volumeInfo.Masters.Stream[id] = new VolumeSettings
            {
                Muted = mute,
                Volume = _streamerMasterVolumes[id],
            };

            // Only roles whose mute differs are changed and reported, so Devices can come back
            // empty while the master entry is always present.
            foreach (var role in _masterRoles.Where(role => _streamRedirectionService.GetMute(id, role) != mute))
            {
                _streamRedirectionService.SetMute(id, role, mute);
                _volumeRepository.SetStreamMute(id, role, mute);
                volumeInfo.Devices[role] = new();
                volumeInfo.Devices[role].Stream[id] = new() { Muted = mute, Volume = _streamRedirectionService.GetVolume(id, role) };
            }

            // When notifying, the event carries the master mute recomputed from the roles, not the
            // mute argument.
            if (needNotify)
            {
                StreamMasterVolumeChangedEvent?.Invoke(this,
                    new StreamMasterVolumeChangedEventArgs(
                        ActionType.Mute,
                        id,
                        new VolumeSetting
                        {
                            Id = id,
                            Volume = GetStreamerMasterVolume(id),
                            Muted = GetStreamerMasterMute(id),
                        }));
            }

            return volumeInfo;
        }

        /// <summary>
        /// Gets the volume for a specified stream redirection id and role
        /// </summary>
        /// <param name="id"></param>
        /// <param name="role"></param>
        /// <returns></returns>
        public float GetStreamingVolume(StreamRedirectionId id, DeviceRole role)
        {
            using var analysis = _logger.TimeAnalysis();

            // A live read from the redirection service; the repository copy is not consulted.
            return _streamRedirectionService.GetVolume(id, role);
        }

        /// <summary>
        /// Gets the mute state for a specified stream redirection id and role
        /// </summary>
        /// <param name="id"></param>
        /// <param name="role"></param>
        /// <returns></returns>
        public bool GetStreamingMute(StreamRedirectionId id, DeviceRole role)
        {
            using var analysis = _logger.TimeAnalysis();

            // A live read from the redirection service.
            return _streamRedirectionService.GetMute(id, role);
        }

        /// <summary>
        /// Gets the current master volume for a given ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public float GetStreamerMasterVolume(StreamRedirectionId id) => _streamerMasterVolumes[id];

        /// <summary>
        /// Gets the current master mute state
        /// Returns true if all settings are muted
        /// </summary>
        /// <returns></returns>
        public bool GetStreamerMasterMute(StreamRedirectionId id) => _masterRoles.Select(role => _streamRedirectionService.GetMute(id, role))
                                                                                .Aggregate((a, b) => a && b);
        #endregion

        #region Set Classic Volume Values
        /// <summary>
        /// Sets master volume across all vads
        /// </summary>
        /// <param name="volume"></param>
        /// <returns></returns>
        public VolumeInfo SetClassicMasterVolume(float volume)
        {
            using var analysis = _logger.TimeAnalysis();

            // Registration is checked first, so an unregistered call throws even in Classic mode.
            CheckRegistrationStatus();
            ValidateMode(ModeId.Classic);

            var volumeInfo = new VolumeInfo();
            lock (_lock)
            {
                // The clamped value becomes the new master; the devices use the unclamped input
                // times their share, clamped afterwards.
                var clamped = Clamp(volume);

                // Master mute is read before any device change, and this method doesn't change
                // mute.
                volumeInfo.Masters.Classic = new VolumeSettings
                {
                    Volume = clamped,
                    Muted = GetClassicMasterMute()
                };

                foreach (var role in _masterRoles)
                {
                    var vad = GetDeviceFromRole(role);

                    if (vad is not null)
                    {
                        // Each device keeps its share of the old master: old master 0.8, device
                        // 0.4 and new volume 0.6 give a share of 0.5 and a device volume of 0.3;
                        // when the old master is about 0 the share is 1, so every device gets the
                        // new volume.
                        var percentageOfMaster = !Services.Utils.Math.AlmostEqual(ClassicMasterVolume, 0) ? _audioDevicesInteropService.GetDeviceVolume(vad) / ClassicMasterVolume : 1f;

                        // Set volume to be clamped with new master percentage applied for volume
                        var newVolume = Clamp(volume * percentageOfMaster);
                        _audioDevicesInteropService.SetDeviceVolume(vad, newVolume);
                        _volumeRepository.SetClassicVolume(role, newVolume);

                        volumeInfo.Devices[role] = new()
                        {
                            Classic = new VolumeSettings { Volume = newVolume, Muted = _audioDevicesInteropService.GetDeviceMute(vad) }
                        };
                    }
                    else
                    {
                        // A master role without a device is skipped with a warning and left out of
                        // the result.
                        _logger.Warning($"unable to set master volume for {role}");
                    }
                }
                // Set after the loop because the loop divides by the old value.
                ClassicMasterVolume = clamped;
            }
            return volumeInfo;
        }

        /// <summary>
        /// Gets classic volume for a specified role
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public float GetClassicVolume(DeviceRole role)
        {
            using var analysis = _logger.TimeAnalysis();

            CheckRegistrationStatus();
            // Stays 0 when no device has this role.
            var volume = 0f;
            var vad = GetDeviceFromRole(role);

            if (vad is not null)
            {
                volume = _audioDevicesInteropService.GetDeviceVolume(vad);
            }
            else
            {
                _logger.Warning($"unable to get volume for {role}");
            }

            return volume;
        }

        /// <summary>
        /// Sets classic volume for a specified role
        /// </summary>
        /// <param name="role"></param>
        /// <param name="volume"></param>
        /// <returns></returns>
        public VolumeInfo SetClassicVolume(DeviceRole role, float volume)
        {
            using var analysis = _logger.TimeAnalysis();
            CheckRegistrationStatus();
            ValidateMode(ModeId.Classic);

            var volumeInfo = new VolumeInfo();
            lock (_lock)
            {
                // Clamped once and used for the device, the repository and the master comparison.
                var clamped = Clamp(volume);
                var vad = GetDeviceFromRole(role);

                if (vad is not null)
                {
                    _audioDevicesInteropService.SetDeviceVolume(vad, clamped);
                    _volumeRepository.SetClassicVolume(role, clamped);

                    volumeInfo.Devices[role] = new()
                    {
                        Classic = new VolumeSettings { Volume = clamped, Muted = _audioDevicesInteropService.GetDeviceMute(vad) }
                    };

                    // Only a master role can raise the master, and only upward: master 0.5 and
                    // Media set to 0.7 gives 0.7, while Chat set to 0.9 leaves 0.5.
                    if (_masterRoles.Contains(role) && ClassicMasterVolume < clamped)
                    {
                        // For ChatMix auto balance
                        ClassicMasterVolume = clamped;
                    }

                    // Inside the device branch, so a role without a device returns an empty
                    // VolumeInfo.
                    volumeInfo.Masters.Classic = new VolumeSettings
                    {
                        Volume = ClassicMasterVolume,
                        Muted = GetClassicMasterMute()
                    };
                }
                else
                {
                    _logger.Warning($"unable to set volume for {role}");
                }
            }

            return volumeInfo;
        }

        /// <summary>
        /// Gets current mute state of master setting
        /// Returns true if all active master vads are muted
        /// </summary>
        /// <returns></returns>
        public bool GetClassicMasterMute()
        {
            using var analysis = _logger.TimeAnalysis();
            CheckRegistrationStatus();
            // Uses a seed of true, so with no active master devices the result is true;
            // IsMasterVad also requires the device to be reported Active.
            return _vads.Where(vad => IsMasterVad(vad)).Select(vad => _audioDevicesInteropService.GetDeviceMute(vad)).Aggregate(true, (a, b) => a && b);
        }

        /// <summary>
        /// Sets master mute state across all vads
        /// </summary>
        /// <param name="mute"></param>
        /// <returns></returns>
        public VolumeInfo SetClassicMasterMute(bool mute)
        {
            using var analysis = _logger.TimeAnalysis();

            CheckRegistrationStatus();
            ValidateMode(ModeId.Classic);

            var volumeInfo = new VolumeInfo();
            // The master entry is filled from the argument, not recomputed from the devices.
            volumeInfo.Masters.Classic = new VolumeSettings
            {
                Muted = mute,
                Volume = ClassicMasterVolume,
            };

            foreach (var role in _masterRoles)
            {
                var vad = GetDeviceFromRole(role);

                if (vad is not null)
                {
                    _audioDevicesInteropService.SetDeviceMute(vad, mute);
                    _volumeRepository.SetClassicMute(role, mute);
                    // _masterRoles has no repeats, so Add on this new VolumeInfo cannot hit an
                    // existing key.
                    volumeInfo.Devices.Add(role, new());
                    volumeInfo.Devices[role].Classic = new VolumeSettings { Muted = mute, Volume = _audioDevicesInteropService.GetDeviceVolume(vad) };
                }
                else
                {
                    // Each missing master role is logged separately; no ClassicVolumeChangedEvent
                    // is raised by this method.
                    _logger.Warning($"unable to set master mute for {role}");
                }
            }

            return volumeInfo;
        }

        /// <summary>
        /// Gets the mute state for a specified role
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public bool GetClassicMute(DeviceRole role)
        {
            using var analysis = _logger.TimeAnalysis();

            CheckRegistrationStatus();
            // Stays false when no device has this role.
            var mute = false;
            var vad = GetDeviceFromRole(role);

            if (vad is not null)
            {
                mute = _audioDevicesInteropService.GetDeviceMute(vad);
            }
            else
            {
                _logger.Warning($"unable to get volume for {role}");
            }

            return mute;
        }

        /// <summary>
        /// Sets classic mute for a specified role
        /// </summary>
        /// <param name="role"></param>
        /// <param name="mute"></param>
        /// <returns></returns>
        public VolumeInfo SetClassicMute(DeviceRole role, bool mute, bool needNotify = true)
        {
            using var analysis = _logger.TimeAnalysis();

            CheckRegistrationStatus();
            ValidateMode(ModeId.Classic);

            var volumeInfo = new VolumeInfo();
            // When no device has the role, nothing changes and an empty VolumeInfo is returned
            // without a warning.
            var vad = GetDeviceFromRole(role);

            if (vad is not null)
            {
                _audioDevicesInteropService.SetDeviceMute(vad, mute);
                _volumeRepository.SetClassicMute(role, mute);

                volumeInfo.Devices[role] = new()
                {
                    Classic = new VolumeSettings { Volume = _audioDevicesInteropService.GetDeviceVolume(vad), Muted = mute }
                };

                // Master mute is recomputed after the change, so unmuting any active master device
                // makes it false.
                volumeInfo.Masters.Classic = new VolumeSettings
                {
                    Volume = ClassicMasterVolume,
                    Muted = GetClassicMasterMute()
                };

                // Unlike VolumeChanged, this raises the event even when the mute was already in
                // that state.
                if (needNotify)
                {
                    ClassicVolumeChangedEvent?.Invoke(this, new ClassicVolumeChangedEventArgs(
                        ActionType.Mute,
                        vad.Role,
                        new VolumeSetting
                        {
                            Role = vad.Role,
                            Muted = mute
                        }
                    ));
                }
            }
            return volumeInfo;
        }
        #endregion

        #region Support Methods
        /// <summary>
        /// Clamps volume between 0 and 1
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static float Clamp(float value) => System.Math.Clamp(value, 0f, 1f);

        /// <summary>
        /// Checks if the desired mode matches the current for validation
        /// </summary>
        /// <param name="expectedMode"></param>
        /// <exception cref="InvalidOperationException"></exception>
        private void ValidateMode(ModeId expectedMode)
        {
            // The mode is compared against the live redirection service value.
            if (_redirectionService.ModeId != expectedMode)
            {
                throw new InvalidOperationException("Cannot be called in current mode");
            }
        }

        /// <summary>
        /// Checks if volume service is registered / mode changed
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        private void CheckRegistrationStatus()
        {
            // Thrown before any device access, because _vads is empty while unregistered.
            if (!_registered)
            {
                throw new InvalidOperationException("Cannot be called when unregistered");
            }
        }

        /// <summary>
        /// Returns null both when unregistered and when the role had no active device at Register.
        /// </summary>
        private AudioDevice? GetDeviceFromRole(DeviceRole role) => _vads.FirstOrDefault(d => d.Role == role);
        #endregion

        #region App / Mode - Param Controls
        /// <summary>
        /// Applies correct parameters relevant to classic mode
        /// </summary>
        private void ApplyClassicParams()
        {
            // loop through in stream roles and apply the params from repo onto the data
            // collate the state and send it upstream
            foreach (var audioDevice in _vads)
            {
                // Each device gets its stored Classic volume and mute from the repository.
                _audioDevicesInteropService.SetDeviceVolume(audioDevice, _volumeRepository.GetClassicVolume(audioDevice.Role));
                _audioDevicesInteropService.SetDeviceMute(audioDevice, _volumeRepository.GetClassicMute(audioDevice.Role));

                // Both redirection ids are pinned at Constants.Volume.Max and unmuted for every
                // role, the mirror of ApplyStreamParams pinning the devices.
                _streamRedirectionService.SetVolume(StreamRedirectionId.Stream, audioDevice.Role, Constants.Volume.Max);
                _streamRedirectionService.SetMute(StreamRedirectionId.Stream, audioDevice.Role, false);

                _streamRedirectionService.SetVolume(StreamRedirectionId.Monitoring, audioDevice.Role, Constants.Volume.Max);
                _streamRedirectionService.SetMute(StreamRedirectionId.Monitoring, audioDevice.Role, false);
            }

            // Here this needs to be hard set as this is our "reset" the master volume to the max volume in classic without using controls
            // Used to determine master volume as all other volumes will be set off this
            ClassicMasterVolume = _masterRoles.Select(role =>
            {
                // A missing device counts as 0, so CG 0.3, Media 0.9 and no Aux device give a
                // master of 0.9; with no master devices at all the master is 0.
                var device = GetDeviceFromRole(role);

                if (device == null)
                {
                    return 0f;
                }

                return _audioDevicesInteropService.GetDeviceVolume(device);
            }).Max();

            // Doing work before registered can cause an invalid set, trying to send requests that will fail
            if (_registered)
            {
                // Skipped during the first apply from Register, and needs registration since
                // GetClassicVolumeSettings checks it.
                SendVolumeDataToClient(GetClassicVolumeSettings());
            }
        }
        #endregion

        #region Send Volume Data Upstream
        /// <summary>
        /// Sends volume data to the client by using websocket
        /// </summary>
        /// <param name="volumeInfo"></param>
        private void SendVolumeDataToClient(VolumeInfo volumeInfo)
        {
            // Every push uses the same event name, whether the data is a Classic or Stream
            // snapshot or a single change.
            var wsEvent = new WebSocketEvent
            {
                Event = WebSocketEvents.SonarEventVolumeData,
                Data = volumeInfo,
            };

            try
            {
                // Serialization and send failures are logged at Error level and not rethrown, so
                // callers carry on.
                var json = JsonConvert.SerializeObject(wsEvent, SerializationSettings.DictionarySerializerSettings);
                _webSocketConnectionManager.SendMessage(json);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "There was an error trying to send volume data back to the client");
            }
        }
        #endregion

        /// <summary>
        /// True only for a device with a master role whose current entry from the information
        /// service reports State.Active; a Chat device is always false.
        /// </summary>
        private bool IsMasterVad(AudioDevice vad)
        {
            if (_masterRoles.Contains(vad.Role))
            {
                // The device is looked up again by the ID of the first registered device with the
                // same role, so its present state is read rather than the one from Register.
                var vadDevice = _audioDevicesInformationService.GetAudioDevice(GetDeviceFromRole(vad.Role).ID);
                // A device the information service no longer returns counts as not master, which
                // leaves it out of the master mute.
                if (vadDevice is null)
                {
                    return false;
                }
                return vadDevice.State is State.Active;
            }
            return false;
        }
    }
}
