/*
 * Keeps the volume and mute of the virtual render devices in step with two modes: in Classic mode
 * the device endpoints themselves are set, and in Stream mode per-role levels are set for the
 * Monitoring and Streaming redirections through the stream redirection service. Each setter checks
 * the current mode, clamps to 0..1, applies the value live, persists it to the volume repository,
 * raises events and returns a partial VolumeInfo holding only what it touched. Register, which the
 * constructor calls, snapshots the devices, subscribes to device volume and mode changes, and
 * applies the current mode; Classic calls and the master mute getters throw until it has run.
 * Master volume is derived as the highest master-role volume and master mute as the AND of the
 * master-role mutes. Mode switches and external device changes push the resulting state as JSON
 * through the WebSocket connection manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.AudioDeviceVolume;
using QuaraTix.Models.Events.Mode;
using QuaraTix.Models.Events.Volume;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.Volumes;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Constants;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.Utils;
using QuaraTix.Services.Volume.Repository;
using Newtonsoft.Json;

namespace QuaraTix.Services.SonarDevices
{
    public class SonarDeviceVolumeService : ISonarDeviceVolumeService
    {
        #region Events
        /// <summary>
        /// Events are raised synchronously on the calling thread. The needNotify flags only gate
        /// some of them: per-role and master events that follow from a derived change are raised
        /// even when needNotify is false.
        /// </summary>
        public event EventHandler<StreamVolumeChangedEventArgs>                                                          StreamVolumeChangedEvent;
        public event EventHandler<StreamMuteChangedEventArgs>                                                            StreamMuteChangedEvent;
        public event EventHandler<StreamMasterVolumeChangedEventArgs>                                                    StreamMasterVolumeChangedEvent;
        public event EventHandler<StreamMasterMuteChangedEventArgs>                                                      StreamMasterMuteChangedEvent;
        public event EventHandler<ClassicMuteChangedEventArgs>                                                           ClassicMuteChangedEvent;
        public event EventHandler<ClassicMasterMuteChangedEventArgs>                                                     ClassicMasterMuteChangedEvent;
        public event EventHandler<ClassicMasterVolumeChangedEventArgs>                                                   ClassicMasterVolumeChangedEvent;
        public event EventHandler<ModeChangedEventArgs>                                                                  ModeChanged;
        #endregion
        
        #region Statics Private Fields
        /// <summary>
        /// Roles this service tracks and reports. ChatCapture is listed here but not among the
        /// master roles, so it never feeds master volume or master mute.
        /// </summary>
        private static readonly DeviceRole[]                                                                     _validRoles             = { DeviceRole.Game, DeviceRole.ChatRender, DeviceRole.ChatCapture, DeviceRole.Media, DeviceRole.Aux };
        /// <summary>
        /// Roles whose levels make up a master value: master volume is the highest of their
        /// volumes, master mute is true only when all of them are muted.
        /// </summary>
        private static readonly DeviceRole[]                                                                     _masterRoles            = { DeviceRole.Game, DeviceRole.ChatRender, DeviceRole.Media, DeviceRole.Aux };
        /// <summary>
        /// Every per-redirection loop and the keys of _streamerMasterVolumes come from this list,
        /// so any other id makes the master lookups throw KeyNotFoundException.
        /// </summary>
        private static readonly StreamRedirectionId[]                                                            _streamRedirectionIds   = { StreamRedirectionId.Monitoring, StreamRedirectionId.Streaming };
        #endregion

        #region Private Fields
        /// <summary>
        /// Set at the end of Register and cleared by Unregister; CheckRegistrationStatus and the
        /// client pushes in ApplyClassicParams and ApplyStreamParams depend on it.
        /// </summary>
        private        bool                                                                                      _registered;
        /// <summary>
        /// Last known mute per device, filled in Register and updated only in VolumeChanged, where
        /// it ensures ClassicMuteChangedEvent is raised only when an external change actually flips
        /// the mute.
        /// </summary>
        private        Dictionary<AudioDevice, bool>                                                             _currentVadMuteState    = new Dictionary<AudioDevice, bool>();
        /// <summary>
        /// Stream master volume per redirection, kept only in memory. Seeded in the constructor,
        /// raised by SetStreamingVolume when a role goes above it, and overwritten by
        /// SetStreamerMasterVolume.
        /// </summary>
        private        Dictionary<StreamRedirectionId, float>                                                    _streamerMasterVolumes  = new Dictionary<StreamRedirectionId, float>();
        /// <summary>
        /// Snapshot of the devices taken in Register; GetDeviceFromRole returns the first entry for
        /// a role, so a second device with the same role is never addressed directly.
        /// </summary>
        private        List<AudioDevice>                                                                         _vads                   = new List<AudioDevice>();
        private readonly IAudioDevicesInformationService                                             _audioDevicesInformationService;
        private readonly IAudioDevicesInteropService                                                 _audioDevicesInteropService;
        private readonly IStreamRedirectionService                                                   _streamRedirectionService;
        private readonly IVolumeRepository                                                           _volumeRepository;
        private readonly IRedirectionService                                                         _redirectionService;
        private readonly ILogger                                                                     _logger;
        private readonly IWebSocketConnectionManager                                                 _webSocketConnectionManager;
        /// <summary>
        /// Serialises SetStreamerMasterVolume, SetClassicMasterVolume and SetClassicVolume; the
        /// other setters and the event handlers do not take it.
        /// </summary>
        private readonly object                                                                      _lock = new object();
        #endregion

        #region Constructors
        public SonarDeviceVolumeService(IAudioDevicesInformationService  audioDevicesInformationService,
                                        IAudioDevicesInteropService    audioDevicesInteropService,
                                        IStreamRedirectionService                  streamRedirectionService,
                                        IVolumeRepository                          volumeRepository,
                                        IRedirectionService                        redirectionService,
                                        IWebSocketConnectionManager                webSocketConnectionManager,
                                        ILogger                                    logger)
        {
            _audioDevicesInformationService = audioDevicesInformationService      ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
            _audioDevicesInteropService     = audioDevicesInteropService          ?? throw new ArgumentNullException(nameof(audioDevicesInteropService));
            _streamRedirectionService       = streamRedirectionService            ?? throw new ArgumentNullException(nameof(streamRedirectionService));
            _volumeRepository               = volumeRepository                    ?? throw new ArgumentNullException(nameof(volumeRepository));
            _redirectionService             = redirectionService                  ?? throw new ArgumentNullException(nameof(redirectionService));
            _webSocketConnectionManager     = webSocketConnectionManager          ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _logger                         = logger                              ?? throw new ArgumentNullException(nameof(logger));

            // Seeds each master from stored role levels, for example Game 0.4, ChatRender 0.7,
            // Media 0.2 and Aux 0.5 for Monitoring give a Monitoring master of 0.7.
            foreach (StreamRedirectionId id in _streamRedirectionIds)
            {
                _streamerMasterVolumes[id] = _masterRoles.Select(role => _volumeRepository.GetStreamVolume(id, role)).Max();
            }

            // Registration runs before _registered is set, so the first mode apply sends nothing
            // to the client; no handler can be attached yet, so the ModeChanged it raises reaches
            // nobody.
            Register();
        }
        #endregion

        #region Properties
        /// <summary>
        /// This value is used to expose the raw classic master volume (and to maintain the classic mode master volume value)
        /// </summary>
        public float           ClassicMasterVolume { get; protected set; }
        #endregion

        #region SubRoutines
        /// <summary>
        /// Read live on each call, and ValidateMode compares against the same source.
        /// </summary>
        public ModeId ModeId => _redirectionService.ModeId;
        
        /// <summary>
        /// Builds the full Stream snapshot: both redirection masters plus every valid role's level
        /// under each redirection. It throws when unregistered because GetStreamerMasterMute checks
        /// registration.
        /// </summary>
        public VolumeInfo GetStreamerVolumeSettings()
        {
            using (_logger.TimeAnalysis(null, nameof(GetStreamerVolumeSettings)))
            {
                VolumeInfo volumeInfo = new VolumeInfo();

                foreach (StreamRedirectionId id in _streamRedirectionIds)
                {
                    volumeInfo.Masters.Stream.Add(id, new VolumeSettings
                    {
                        Volume = _streamerMasterVolumes[id],
                        Muted  = GetStreamerMasterMute(id)
                    });

                    foreach (DeviceRole role in _validRoles)
                    {
                        // The first redirection creates the role entry and the second adds to it,
                        // so each role ends up carrying both Monitoring and Streaming settings.
                        if (!volumeInfo.Devices.TryGetValue(role, out RedirectionVolumes _))
                        {
                            volumeInfo.Devices.Add(role, new RedirectionVolumes());
                        }

                        volumeInfo.Devices[role].Stream.Add(id, GetVolumeSetting(id, role));
                    }
                }

                return volumeInfo;
            }
        }
        
        /// <summary>
        /// Does nothing when already registered, so the constructor call and a later explicit call
        /// do not double-subscribe.
        /// </summary>
        public void Register()
        {
            using (_logger.TimeAnalysis(null, nameof(Register)))
            {
                if (!_registered)
                {
                    // Keeps only render devices in the Active or Disabled state whose role is one
                    // of the valid roles.
                    IEnumerable<AudioDevice> vads = _audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Render, State.Active | State.Disabled, true, false)
                                                                                   .Where(x => _validRoles.Contains(x.Role));

                    // Subscribed before _vads is filled; VolumeChanged ignores ids not yet in
                    // _vads, so events arriving in between are dropped.
                    _audioDevicesInteropService.VolumeChanged += VolumeChanged;

                    foreach (AudioDevice vad in vads)
                    {
                        _vads.Add(vad);

                        // Dictionary.Add throws if the sequence yields an equal device twice,
                        // leaving registration half done with _registered still false.
                        _currentVadMuteState.Add(vad, _audioDevicesInteropService.GetDeviceMute(vad));
                    }

                    // The current mode is applied before subscribing to further mode changes, so
                    // the devices are in the right state first.
                    ModeChangedEventHandler(this, new ModeChangedEventArgs(_redirectionService.ModeId));
                    _redirectionService.ModeChanged += ModeChangedEventHandler;

                    _registered = true;
                }
            }
        }

        /// <summary>
        /// Only detaches and forgets the device snapshot; ClassicMasterVolume and
        /// _streamerMasterVolumes keep their values for a later Register.
        /// </summary>
        public void Unregister()
        {
            using (_logger.TimeAnalysis(null, nameof(Unregister)))
            {
                if (_registered)
                {
                    _redirectionService.ModeChanged -= ModeChangedEventHandler;
                    _audioDevicesInteropService.VolumeChanged -= VolumeChanged;

                    _vads.Clear();
                    _currentVadMuteState.Clear();

                    _registered = false;
                }
            }
        }

        /// <summary>
        /// Sets one role on one redirection. The master can only go up here: with Monitoring master
        /// 0.6, setting Game to 0.8 makes the master 0.8 and raises StreamMasterVolumeChangedEvent,
        /// while setting 0.5 leaves it at 0.6.
        /// </summary>
        public VolumeInfo SetStreamingVolume(StreamRedirectionId id, DeviceRole role, float volume, bool needNotify = true)
        {
            using (_logger.TimeAnalysis(null, nameof(SetStreamingVolume)))
            {
                // Throws InvalidOperationException unless the redirection service reports Stream
                // mode.
                ValidateMode(ModeId.Stream);

                // Read before the change so the comparison below sees the master as it was.
                float currentVolume = _streamerMasterVolumes[id];
                float clampedVolume = Clamp(volume);

                // Applied live first, then persisted, so ApplyStreamParams can restore the value
                // after a switch back to Stream mode.
                _streamRedirectionService.SetVolume(id, role, clampedVolume);
                _volumeRepository.SetStreamVolume(id, role, clampedVolume);

                if (needNotify)
                {
                    StreamVolumeChangedEvent?.Invoke(this, new StreamVolumeChangedEventArgs(role, id, GetStreamingVolume(id, role)));
                }

                VolumeInfo volumeInfo = new VolumeInfo();

                // ChatCapture is excluded because it is not a master role, so capture levels never
                // lift the master.
                if (role != DeviceRole.ChatCapture && clampedVolume > currentVolume)
                {
                    volumeInfo.Masters.Stream[id] = new VolumeSettings
                    {
                        Volume = clampedVolume,
                        Muted  = GetStreamerMasterMute(id)
                    };

                    _streamerMasterVolumes[id] = clampedVolume;
                    StreamMasterVolumeChangedEvent?.Invoke(this, new StreamMasterVolumeChangedEventArgs(id, GetStreamerMasterVolume(id)));
                }

                // The result holds only this role and, when it was raised, the master.
                volumeInfo.Devices[role] = new RedirectionVolumes();
                volumeInfo.Devices[role].Stream[id] = new VolumeSettings() { Volume = volume, Muted = _streamRedirectionService.GetMute(id, role) };

                return volumeInfo;
            }
        }

        /// <summary>
        /// Master mute is derived, so it is sampled before and after the change. With Game,
        /// ChatRender and Media muted and Aux active and unmuted, muting Aux flips the master from
        /// false to true and raises StreamMasterMuteChangedEvent even when needNotify is false.
        /// </summary>
        public VolumeInfo SetStreamingMute(StreamRedirectionId id, DeviceRole role, bool mute, bool needNotify = true)
        {
            using (_logger.TimeAnalysis(null, nameof(SetStreamingMute)))
            {
                ValidateMode(ModeId.Stream);
     
                bool previousState = GetStreamerMasterMute(id);
                VolumeInfo volumeInfo = new VolumeInfo();

                _streamRedirectionService.SetMute(id, role, mute);
                _volumeRepository.SetStreamMute(id, role, mute);

                volumeInfo.Devices[role] = new RedirectionVolumes();
                volumeInfo.Devices[role].Stream[id] = new VolumeSettings { Muted = mute, Volume = _streamRedirectionService.GetVolume(id, role) };

                // Re-evaluated after SetMute so the comparison sees the role's new state.
                bool newState = GetStreamerMasterMute(id);

                if (newState != previousState)
                {
                    volumeInfo.Masters.Stream[id] = new VolumeSettings
                    {
                        Muted = newState,
                        Volume = _streamerMasterVolumes[id]
                    };

                    StreamMasterMuteChangedEvent?.Invoke(this, new StreamMasterMuteChangedEventArgs(id, newState));
                }

                if (needNotify)
                {
                    StreamMuteChangedEvent?.Invoke(this, new StreamMuteChangedEventArgs(role, id, GetStreamingMute(id, role)));
                }

                return volumeInfo;
            }
        }

        /// <summary>
        /// Rescales every master role in proportion to the old master. With old master 0.8, Game at
        /// 0.4 and new master 0.5, the multiplier is 0.5 and Game becomes 0.25, keeping the balance
        /// between roles.
        /// </summary>
        public VolumeInfo SetStreamerMasterVolume(StreamRedirectionId id, float volume, bool needNotify = true)
        {
            using (_logger.TimeAnalysis(null, nameof(SetStreamerMasterVolume)))
            {
                ValidateMode(ModeId.Stream);

                VolumeInfo volumeInfo = new VolumeInfo();

                lock (_lock)
                {
                    float clampedVolume = Clamp(volume);
                    // Captured before the overwrite below, because each role's multiplier divides
                    // by the old master.
                    float previousValue = _streamerMasterVolumes[id];

                    _streamerMasterVolumes[id] = clampedVolume;
                    volumeInfo.Masters.Stream[id] = new VolumeSettings
                    {
                        Volume = clampedVolume,
                        Muted  = GetStreamerMasterMute(id)
                    };

                    foreach (DeviceRole role in _masterRoles)
                    {
                        float roleVolume     = _streamRedirectionService.GetVolume(id, role);
                        // When Utils.Math.AlmostEqual treats the old master as zero the ratio
                        // cannot be computed, so the multiplier falls back to 1 and every master
                        // role is set to the new master.
                        float roleMultiplier = !Utils.Math.AlmostEqual(previousValue, 0.0f, float.Epsilon) ? roleVolume / previousValue : 1.0f;
                        float newRoleVolume  = clampedVolume * roleMultiplier;

                        _streamRedirectionService.SetVolume(id, role, newRoleVolume);
                        _volumeRepository.SetStreamVolume(id, role, newRoleVolume);

                        volumeInfo.Devices[role] = new RedirectionVolumes();
                        volumeInfo.Devices[role].Stream[id] = new VolumeSettings { Volume = newRoleVolume, Muted = _streamRedirectionService.GetMute(id, role) };

                        // Uses the State held in the Register snapshot; a role with no device
                        // gives null here and raises no event.
                        if (GetDeviceFromRole(role)?.State == State.Active)
                        {
                            StreamVolumeChangedEvent?.Invoke(this, new StreamVolumeChangedEventArgs(role, id, GetStreamingVolume(id, role)));
                        }
                    }

                    // needNotify only gates the master event; per-role events above are raised
                    // regardless.
                    if (needNotify)
                    {
                        StreamMasterVolumeChangedEvent?.Invoke(this, new StreamMasterVolumeChangedEventArgs(id, GetStreamerMasterVolume(id)));
                    }
                }

                return volumeInfo;
            }
        }

        /// <summary>
        /// Only master roles whose current mute differs are changed, so the returned Devices and
        /// the per-role StreamMuteChangedEvent cover just those roles.
        /// </summary>
        public VolumeInfo SetStreamerMasterMute(StreamRedirectionId id, bool mute, bool needNotify = true)
        {
            using (_logger.TimeAnalysis(null, nameof(SetStreamerMasterMute)))
            {
                ValidateMode(ModeId.Stream);

                VolumeInfo volumeInfo = new VolumeInfo();

                // The reported volume is the in-memory master; muting does not change any level.
                volumeInfo.Masters.Stream[id] = new VolumeSettings
                {
                     Muted  = mute,
                     Volume = _streamerMasterVolumes[id]
                };

                foreach (DeviceRole role in _masterRoles.Where(role => _streamRedirectionService.GetMute(id, role) != mute))
                {
                    _streamRedirectionService.SetMute(id, role, mute);
                    _volumeRepository.SetStreamMute(id, role, mute);

                    volumeInfo.Devices[role] = new RedirectionVolumes();
                    volumeInfo.Devices[role].Stream[id] = new VolumeSettings { Muted = mute, Volume = _streamRedirectionService.GetVolume(id, role) };

                    StreamMuteChangedEvent?.Invoke(this, new StreamMuteChangedEventArgs(role, id, GetStreamingMute(id, role)));
                }

                if (needNotify)
                {
                    StreamMasterMuteChangedEvent?.Invoke(this, new StreamMasterMuteChangedEventArgs(id, GetStreamerMasterMute(id)));
                }

                return volumeInfo;
            }
        }

        /// <summary>
        /// Reads the live level from the redirection service, not the repository.
        /// </summary>
        public float GetStreamingVolume(StreamRedirectionId id, DeviceRole role)
        {
            using (_logger.TimeAnalysis(null, nameof(GetStreamingVolume)))
            {
                return _streamRedirectionService.GetVolume(id, role);
            }
        }

        public bool GetStreamingMute(StreamRedirectionId id, DeviceRole role)
        {
            using (_logger.TimeAnalysis(null, nameof(GetStreamingMute)))
            {
                return _streamRedirectionService.GetMute(id, role);
            }
        }

        /// <summary>
        /// In-memory value only; throws KeyNotFoundException for an id outside the two tracked
        /// redirections.
        /// </summary>
        public float GetStreamerMasterVolume(StreamRedirectionId id)
        {
            return _streamerMasterVolumes[id];
        }

        /// <summary>
        /// True only when every master-role device that is currently active, per a fresh lookup by
        /// ID, is muted on this redirection. Devices that vanished or are not active are skipped,
        /// and when none remain the seed makes the result true.
        /// </summary>
        public bool GetStreamerMasterMute(StreamRedirectionId id)
        {
            CheckRegistrationStatus();

            return _vads.Where(vad => _masterRoles.Contains(vad.Role))
                        .Where(vad =>
                        {
                            AudioDevice newVad = _audioDevicesInformationService.GetAudioDevice(vad.ID);

                            if (newVad == null) { return false; }

                            return newVad.State == State.Active;
                        })
                        .Select(vad => _streamRedirectionService.GetMute(id, vad.Role))
                        .Aggregate(true, (a, b) => a & b);
        }

        /// <summary>
        /// Full Classic snapshot: the stored master plus live device volume and mute for each valid
        /// role; a role with no device reports 0 and unmuted.
        /// </summary>
        public VolumeInfo GetClassicVolumeSettings()
        {
            using (_logger.TimeAnalysis(null, nameof(GetClassicVolumeSettings)))
            {
                CheckRegistrationStatus();

                VolumeInfo volumeInfo = new VolumeInfo();

                volumeInfo.Masters.Classic = new VolumeSettings
                {
                    Volume = ClassicMasterVolume,
                    Muted  = GetClassicMasterMute()
                };

                foreach (DeviceRole role in _validRoles)
                {
                    volumeInfo.Devices[role] = new RedirectionVolumes() { Classic = new VolumeSettings { Volume = GetClassicVolume(role), Muted = GetClassicMute(role) } };
                }

                return volumeInfo;
            }
        }

        /// <summary>
        /// Rescales each master-role device against the old master. With ClassicMasterVolume 0.8,
        /// Media at 0.4 and a new volume of 0.6, the multiplier is 0.5 and Media becomes 0.3.
        /// </summary>
        public VolumeInfo SetClassicMasterVolume(float volume, bool needNotify = true)
        {
            using (_logger.TimeAnalysis(null, nameof(SetClassicMasterVolume)))
            {
                CheckRegistrationStatus();
                ValidateMode(ModeId.Classic);

                VolumeInfo volumeInfo = new VolumeInfo();

                lock (_lock)
                {
                    float clampedVolume = Clamp(volume);

                    // Mute is not changed here, so reading it before the loop gives the same
                    // result.
                    volumeInfo.Masters.Classic = new VolumeSettings { Volume = clampedVolume, Muted = GetClassicMasterMute() };

                    foreach (DeviceRole role in _masterRoles)
                    {
                        AudioDevice vad = GetDeviceFromRole(role);

                        if (vad != null)
                        {
                            float previousVolume = _audioDevicesInteropService.GetDeviceVolume(vad);
                            // ClassicMasterVolume is only updated after the loop, so every role is
                            // scaled against the same old master.
                            float previousMaster = ClassicMasterVolume;
                            float multiplier     = !Utils.Math.AlmostEqual(previousMaster, 0.0f, float.Epsilon) ? previousVolume / previousMaster : 1.0f;
                            float newVolume      = Clamp(volume * multiplier);

                            _audioDevicesInteropService.SetDeviceVolume(vad, newVolume);
                            _volumeRepository.SetClassicVolume(role, newVolume);

                            volumeInfo.Devices[role] = new RedirectionVolumes() { Classic = new VolumeSettings { Volume = newVolume, Muted = _audioDevicesInteropService.GetDeviceMute(vad) } };
                        }
                        else
                        {
                            _logger.Warning($"unable to set master volume for {role}");
                        }
                    }

                    // The old value is kept for the event arguments.
                    float oldVolume = ClassicMasterVolume;

                    ClassicMasterVolume = clampedVolume;

                    if (needNotify)
                    {
                        ClassicMasterVolumeChangedEvent?.Invoke(this, new ClassicMasterVolumeChangedEventArgs(oldVolume, ClassicMasterVolume));
                    }
                }

                return volumeInfo;
            }
        }

        /// <summary>
        /// Reads the live endpoint volume; a role with no device gives 0 and a warning.
        /// </summary>
        public float GetClassicVolume(DeviceRole role)
        {
            using (_logger.TimeAnalysis(null, nameof(GetClassicVolume)))
            {
                CheckRegistrationStatus();

                float    result = 0.0f;
                AudioDevice vad    = GetDeviceFromRole(role);

                if (vad != null)
                {
                    result = _audioDevicesInteropService.GetDeviceVolume(vad);
                }
                else
                {
                    _logger.Warning($"unable to get volume for {role}");
                }

                return result;
            }
        }

        /// <summary>
        /// Sets one device and can only raise the master: with master 0.5, setting Media to 0.7
        /// lifts it to 0.7 and raises ClassicMasterVolumeChangedEvent. A role with no device
        /// returns an empty VolumeInfo after a warning.
        /// </summary>
        public VolumeInfo SetClassicVolume(DeviceRole role, float volume)
        {
            using (_logger.TimeAnalysis(null, nameof(SetClassicVolume)))
            {
                CheckRegistrationStatus();
                ValidateMode(ModeId.Classic);

                VolumeInfo volumeInfo   = new VolumeInfo();

                lock (_lock)
                {
                    float    clampedVolume = Clamp(volume);
                    AudioDevice vad           = GetDeviceFromRole(role);

                    if (vad != null)
                    {
                        _audioDevicesInteropService.SetDeviceVolume(vad, clampedVolume);
                        _volumeRepository.SetClassicVolume(role, volume);

                        volumeInfo.Devices[role] = new RedirectionVolumes() { Classic = new VolumeSettings { Volume = clampedVolume, Muted = _audioDevicesInteropService.GetDeviceMute(vad) } };

                        // ChatCapture is excluded because only master roles can lift the master.
                        if (_masterRoles.Contains(role) && ClassicMasterVolume < clampedVolume)
                        {
                            float oldValue = ClassicMasterVolume;

                            ClassicMasterVolume = clampedVolume;
                            ClassicMasterVolumeChangedEvent?.Invoke(this, new ClassicMasterVolumeChangedEventArgs(oldValue, ClassicMasterVolume));
                        }

                        volumeInfo.Masters.Classic = new VolumeSettings
                        {
                            Volume = ClassicMasterVolume,
                            Muted  = GetClassicMasterMute()
                        };
                    }
                    else
                    {
                        _logger.Warning($"unable to set volume for {role}");
                    }
                }

                return volumeInfo;
            }
        }

        /// <summary>
        /// True only when all active master-role devices are muted; when none is active the seed
        /// makes the result true.
        /// </summary>
        public bool GetClassicMasterMute()
        {
            using (_logger.TimeAnalysis(null, nameof(GetClassicMasterMute)))
            {
                CheckRegistrationStatus();

                return _vads.Where(vad => IsMasterVad(vad))
                            .Select(vad => _audioDevicesInteropService.GetDeviceMute(vad))
                            .Aggregate(true, (a, b) => a & b);
            }
        }

        /// <summary>
        /// Mutes or unmutes every master-role device regardless of its current state, so unlike the
        /// Stream version the returned Devices list every role that has a device.
        /// </summary>
        public VolumeInfo SetClassicMasterMute(bool mute, bool needNotify = true)
        {
            using (_logger.TimeAnalysis(null, nameof(SetClassicMasterMute)))
            {
                CheckRegistrationStatus();
                ValidateMode(ModeId.Classic);

                VolumeInfo volumeInfo = new VolumeInfo();

                volumeInfo.Masters.Classic = new VolumeSettings
                {
                    Muted  = mute,
                    Volume = ClassicMasterVolume
                };

                foreach (DeviceRole role in _masterRoles)
                {
                    AudioDevice vad = GetDeviceFromRole(role);

                    if (vad != null)
                    {
                        _audioDevicesInteropService.SetDeviceMute(vad, mute);
                        _volumeRepository.SetClassicMute(role, mute);

                        // Add cannot collide here because the VolumeInfo is new and the master
                        // roles are distinct.
                        volumeInfo.Devices.Add(role, new RedirectionVolumes());
                        volumeInfo.Devices[role].Classic = new VolumeSettings { Muted = mute, Volume = _audioDevicesInteropService.GetDeviceVolume(vad) };
                    }
                    else
                    {
                        _logger.Warning($"unable to set master mute for {role}");
                    }
                }

                // No per-role ClassicMuteChangedEvent is raised here; only the master event, gated
                // by needNotify.
                if (needNotify)
                {
                    ClassicMasterMuteChangedEvent?.Invoke(this, new ClassicMasterMuteChangedEventArgs(mute));
                }

                return volumeInfo;
            }
        }

        /// <summary>
        /// Reads the live endpoint mute; a role with no device reports false and logs a warning.
        /// </summary>
        public bool GetClassicMute(DeviceRole role)
        {
            using (_logger.TimeAnalysis(null, nameof(GetClassicMute)))
            {
                CheckRegistrationStatus();

                bool    result = false;
                AudioDevice vad    = GetDeviceFromRole(role);

                if (vad != null)
                {
                    result = _audioDevicesInteropService.GetDeviceMute(vad);
                }
                else
                {
                    _logger.Warning($"unable to get volume for {role}");
                }

                return result;
            }
        }

        /// <summary>
        /// Master mute is sampled before and after, so muting the last unmuted active master device
        /// raises ClassicMasterMuteChangedEvent even when needNotify is false. A role with no
        /// device returns an empty VolumeInfo.
        /// </summary>
        public VolumeInfo SetClassicMute(DeviceRole role, bool mute, bool needNotify = true)
        {
            using (_logger.TimeAnalysis(null, nameof(SetClassicMute)))
            {
                CheckRegistrationStatus();
                ValidateMode(ModeId.Classic);

                VolumeInfo volumeInfo     = new VolumeInfo();
                AudioDevice vad              = GetDeviceFromRole(role);

                if (vad != null)
                {
                    bool oldClassicMasterState = GetClassicMasterMute();

                    _audioDevicesInteropService.SetDeviceMute(vad, mute);
                    _volumeRepository.SetClassicMute(role, mute);

                    volumeInfo.Devices[role] = new RedirectionVolumes() { Classic = new VolumeSettings { Volume = _audioDevicesInteropService.GetDeviceVolume(vad), Muted = mute } };

                    bool newClassicMasterState = GetClassicMasterMute();

                    volumeInfo.Masters.Classic = new VolumeSettings { Volume = ClassicMasterVolume, Muted = newClassicMasterState };

                    if (oldClassicMasterState != newClassicMasterState)
                    {
                        ClassicMasterMuteChangedEvent?.Invoke(this, new ClassicMasterMuteChangedEventArgs(newClassicMasterState));
                    }

                    if (needNotify)
                    {
                        ClassicMuteChangedEvent?.Invoke(this, new ClassicMuteChangedEventArgs(vad.Role, mute));
                    }
                }

                return volumeInfo;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Handles volume or mute changes made to a device from outside, for example in the system
        /// mixer. Devices not in the snapshot are ignored, and any exception is logged at Debug
        /// level rather than rethrown into the interop service.
        /// </summary>
        private void VolumeChanged(object sender, AudioDeviceVolumeEventArgs e)
        {
            if (e == null) { return; }

            try
            {
                AudioDevice vad = _vads.FirstOrDefault(x => x.ID == e.Id);

                if (vad != default(AudioDevice))
                {
                    VolumeInfo volumeInfo = new VolumeInfo();

                    // In Classic mode the external change is accepted and persisted as the role's
                    // Classic setting.
                    if (_redirectionService.ModeId == ModeId.Classic)
                    {
                        _volumeRepository.SetClassicVolume(vad.Role, e.MasterVolume);
                        _volumeRepository.SetClassicMute(vad.Role, e.Muted);

                        // The master is raised silently here; no ClassicMasterVolumeChangedEvent
                        // is raised for it.
                        if (_masterRoles.Contains(vad.Role) && ClassicMasterVolume < e.MasterVolume)
                        {
                            ClassicMasterVolume = e.MasterVolume;
                        }

                        // FirstOrDefault on a dictionary yields a pair with a default key when the
                        // device is missing, which the check below rejects.
                        KeyValuePair<AudioDevice, bool> pair = _currentVadMuteState.FirstOrDefault(x => x.Key == vad);

                        if (pair.Key != default(AudioDevice) && pair.Value != e.Muted)
                        {
                            ClassicMuteChangedEvent?.Invoke(this, new ClassicMuteChangedEventArgs(vad.Role, e.Muted));
                            _currentVadMuteState[pair.Key] = e.Muted;
                        }

                        volumeInfo.Masters.Classic = new VolumeSettings { Volume = ClassicMasterVolume, Muted = GetClassicMasterMute() };
                        // The VolumeInfo is new, so Add has nothing to collide with.
                        volumeInfo.Devices.Add(vad.Role, new RedirectionVolumes() { Classic = new VolumeSettings { Volume = e.MasterVolume, Muted = e.Muted } });
                    }
                    else
                    {
                        // In Stream mode the endpoint is forced back to max and unmuted, since
                        // levels are controlled through the redirections instead.
                        _audioDevicesInteropService.SetDeviceVolume(vad, Constants.Volume.Max);
                        _audioDevicesInteropService.SetDeviceMute(vad, false);

                        // The whole Stream snapshot is sent, not just this device.
                        volumeInfo = GetStreamerVolumeSettings();
                    }

                    SendVolumeDataToClient(volumeInfo);
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "There was an error trying to apply audio parameters settings");
            }
        }

        /// <summary>
        /// Dispatches to the apply step for the new mode. Failures and unknown modes are only
        /// logged, and the finally block forwards ModeChanged in every case, including after an
        /// exception.
        /// </summary>
        private void ModeChangedEventHandler(object sender, ModeChangedEventArgs e)
        {
            try
            {
                switch (e.ModeId)
                {
                    case ModeId.Classic:
                        ApplyClassicParams();
                        break;
                    case ModeId.Stream:
                        ApplyStreamParams();
                        break;
                    default:
                        _logger.Debug($"There was an error the mode {e.ModeId} is unknown");
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "There was an error trying to apply volume changes");
            }
            finally
            {
                ModeChanged?.Invoke(this, new ModeChangedEventArgs(e.ModeId));
            }
        }
        
        /// <summary>
        /// Puts every device endpoint at max and unmuted, then restores both redirections' stored
        /// role levels and mutes. _streamerMasterVolumes is not recomputed here; it keeps its
        /// in-memory values.
        /// </summary>
        private void ApplyStreamParams()
        {
            foreach (AudioDevice vad in _vads)
            {
                _audioDevicesInteropService.SetDeviceVolume(vad, Constants.Volume.Max);
                _audioDevicesInteropService.SetDeviceMute(vad, false);

                _streamRedirectionService.SetVolume(StreamRedirectionId.Monitoring, vad.Role, _volumeRepository.GetStreamVolume(StreamRedirectionId.Monitoring, vad.Role));
                _streamRedirectionService.SetMute(StreamRedirectionId.Monitoring,   vad.Role, _volumeRepository.GetStreamMute(StreamRedirectionId.Monitoring,     vad.Role));
                _streamRedirectionService.SetVolume(StreamRedirectionId.Streaming,     vad.Role, _volumeRepository.GetStreamVolume(StreamRedirectionId.Streaming,         vad.Role));
                _streamRedirectionService.SetMute(StreamRedirectionId.Streaming,       vad.Role, _volumeRepository.GetStreamMute(StreamRedirectionId.Streaming,           vad.Role));
            }

            // False during the first apply from Register, so no push happens before registration
            // completes.
            if (_registered)
            {
                SendVolumeDataToClient(GetStreamerVolumeSettings());
            }
        }

        /// <summary>
        /// Both values come live from the redirection service.
        /// </summary>
        private VolumeSettings GetVolumeSetting(StreamRedirectionId id, DeviceRole role)
        {
            return new VolumeSettings() { Volume = GetStreamingVolume(id, role), Muted = GetStreamingMute(id, role) };
        }

        /// <summary>
        /// Bounds every incoming volume to the 0..1 range, so 1.4 becomes 1 and -0.2 becomes 0.
        /// </summary>
        private static float Clamp(float value)
        {
            return System.Math.Clamp(value, 0f, 1f);
        }

        /// <summary>
        /// Guards every setter so Classic calls cannot touch device levels in Stream mode and the
        /// reverse.
        /// </summary>
        private void ValidateMode(ModeId expectedMode)
        {
            if (_redirectionService.ModeId != expectedMode)
            {
                throw new InvalidOperationException("Cannot be called in current mode");
            }
        }

        /// <summary>
        /// Used by all Classic methods and by GetStreamerMasterMute, which read the device
        /// snapshot.
        /// </summary>
        private void CheckRegistrationStatus()
        {
            if (!_registered)
            {
                throw new InvalidOperationException("Cannot be called when unregistered");
            }
        }

        /// <summary>
        /// Searches the Register snapshot, so it returns null for every role before Register and
        /// after Unregister.
        /// </summary>
        private AudioDevice GetDeviceFromRole(DeviceRole role)
        {
            return _vads.FirstOrDefault(d => d.Role == role);
        }

        /// <summary>
        /// The state lookup uses the ID of the first snapshot device with the same role, so devices
        /// sharing a role all report that first device's state.
        /// </summary>
        private bool IsMasterVad(AudioDevice vad)
        {
            if (_masterRoles.Contains(vad.Role))
            {
                AudioDevice newVad = _audioDevicesInformationService.GetAudioDevice(GetDeviceFromRole(vad.Role).ID);

                if (newVad == null) { return false; }

                return newVad.State == State.Active;
            }

            return false;
        }

        /// <summary>
        /// Inverse of ApplyStreamParams: devices get their stored Classic volume and mute, and both
        /// redirections go to max and unmuted for every role.
        /// </summary>
        private void ApplyClassicParams()
        {
            foreach (AudioDevice vad in _vads)
            {
                _audioDevicesInteropService.SetDeviceVolume(vad, _volumeRepository.GetClassicVolume(vad.Role));
                _audioDevicesInteropService.SetDeviceMute(vad, _volumeRepository.GetClassicMute(vad.Role));

                _streamRedirectionService.SetVolume(StreamRedirectionId.Monitoring, vad.Role, Constants.Volume.Max);
                _streamRedirectionService.SetMute(StreamRedirectionId.Monitoring,   vad.Role, false);
                _streamRedirectionService.SetVolume(StreamRedirectionId.Streaming,     vad.Role, Constants.Volume.Max);
                _streamRedirectionService.SetMute(StreamRedirectionId.Streaming,       vad.Role, false);
            }

            // The master is rebuilt as the highest live master-role volume, with a missing role
            // counting 0; Game 0.3, ChatRender 0.9, Media 0.5 and no Aux device give 0.9. Max
            // cannot throw because there are always four master roles.
            ClassicMasterVolume = _masterRoles.Select(role =>
            {
                AudioDevice vad = GetDeviceFromRole(role);
                if (vad == null) { return 0f; }

                return _audioDevicesInteropService.GetDeviceVolume(vad);
            }).Max();

            // False during the first apply from Register, and GetClassicVolumeSettings would throw
            // then.
            if (_registered)
            {
                SendVolumeDataToClient(GetClassicVolumeSettings());
            }
        }

        /// <summary>
        /// Wraps the settings in a WebSocketEvent tagged SonarEventVolumeData and serialises them
        /// with the dictionary-aware settings, so the role- and redirection-keyed maps come out as
        /// JSON objects.
        /// </summary>
        private void SendVolumeDataToClient(VolumeInfo volumeInfo)
        {
            WebSocketEvent response = new WebSocketEvent
            {
                Event = WebSocketEvents.SonarEventVolumeData,
                Data = volumeInfo
            };

            // Serialisation and send failures are logged and swallowed, so a broken connection
            // never aborts the volume change that triggered the push.
            try
            {
                string responseAsJson = JsonConvert.SerializeObject(response, SerializationSettings.DictionarySerializerSettings);

                _webSocketConnectionManager.SendMessage(responseAsJson);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "There was an error trying to send volume data back to the client");
            }
        }
        #endregion
    }
}
