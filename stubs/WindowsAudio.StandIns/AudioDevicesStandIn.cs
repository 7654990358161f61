// Stand-in for the Windows audio device layer (Core Audio endpoints), which this machine lacks. It
// keeps an in-memory set of endpoints: the five virtual devices the engine finds by role (Game, Chat
// render, Chat capture, Media, Aux) plus one speaker and one microphone. Defaults per role, volume,
// mute and state change only through its members, which raise the interface's events. No
// application plays here, so no device has an audio session and no device comes or goes.
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceRouting;
using QuaraTix.Models.Events.AudioDeviceVolume;
using QuaraTix.Models.Events.AudioSessions;

namespace WindowsAudio.StandIns;

public class AudioDevicesStandIn : IAudioDevicesInteropService
{
    private readonly object _lock = new();
    private readonly Dictionary<string, Endpoint> _endpoints = new();
    private readonly Dictionary<(DeviceDataFlow, DeviceDefaultRoles), string> _defaults = new();

    public AudioDevicesStandIn()
    {
        Add("{0.0.0.00000000}.{speakers}", "Speakers", DeviceDataFlow.Render, DeviceRole.None, 2);
        Add("{0.0.1.00000000}.{microphone}", "Microphone", DeviceDataFlow.Capture, DeviceRole.None, 1);
        Add("{0.0.0.00000000}.{vad-game}", "Game (virtual)", DeviceDataFlow.Render, DeviceRole.Game, 8);
        Add("{0.0.0.00000000}.{vad-chat}", "Chat (virtual)", DeviceDataFlow.Render, DeviceRole.ChatRender, 2);
        Add("{0.0.1.00000000}.{vad-mic}", "Microphone (virtual)", DeviceDataFlow.Capture, DeviceRole.ChatCapture, 2);
        Add("{0.0.0.00000000}.{vad-media}", "Media (virtual)", DeviceDataFlow.Render, DeviceRole.Media, 2);
        Add("{0.0.0.00000000}.{vad-aux}", "Aux (virtual)", DeviceDataFlow.Render, DeviceRole.Aux, 2);

        // As on a fresh system, the physical devices are the defaults of every role.
        foreach (var role in new[] { DeviceDefaultRoles.Console, DeviceDefaultRoles.Multimedia, DeviceDefaultRoles.Communications })
        {
            _defaults[(DeviceDataFlow.Render, role)] = "{0.0.0.00000000}.{speakers}";
            _defaults[(DeviceDataFlow.Capture, role)] = "{0.0.1.00000000}.{microphone}";
        }
    }

    public event EventHandler<DeviceStateEventArgs> DeviceStateEvent;

    public event EventHandler<DefaultDeviceEventArgs> DefaultDeviceEvent;

    public event EventHandler<AudioDeviceVolumeEventArgs> VolumeChanged;

    // The device set is fixed and nothing plays on it, so these are never raised.
    public event EventHandler<DeviceEventArgs> DeviceAddedEvent { add { } remove { } }

    public event EventHandler<DeviceEventArgs> DeviceRemovedEvent { add { } remove { } }

    public event EventHandler<AudioSessionEventArgs> SessionOpen { add { } remove { } }

    public event EventHandler<AudioSessionEventArgs> SessionClose { add { } remove { } }

    public List<AudioDevice> GetAudioDeviceList(State state, DeviceDataFlow? dataFlow = null)
    {
        lock (_lock)
        {
            return _endpoints.Values
                .Where(e => (e.State & state) != 0
                    && (dataFlow is null or DeviceDataFlow.All || e.DataFlow == dataFlow))
                .Select(ToAudioDevice)
                .ToList();
        }
    }

    public AudioDevice GetAudioDevice(string id)
    {
        lock (_lock)
        {
            return id is not null && _endpoints.TryGetValue(id, out var endpoint) ? ToAudioDevice(endpoint) : null;
        }
    }

    public float GetDeviceVolume(AudioDevice device)
    {
        lock (_lock)
        {
            return Find(device?.ID).Volume;
        }
    }

    public void SetDeviceVolume(AudioDevice device, float volume)
    {
        Endpoint endpoint;
        lock (_lock)
        {
            endpoint = Find(device?.ID);
            volume = Math.Clamp(volume, 0f, 1f);
            if (endpoint.Volume == volume) return;
            endpoint.Volume = volume;
        }

        VolumeChanged?.Invoke(this, new AudioDeviceVolumeEventArgs(endpoint.Muted, volume, endpoint.Id));
    }

    public bool GetDeviceMute(AudioDevice device)
    {
        lock (_lock)
        {
            return Find(device?.ID).Muted;
        }
    }

    public void SetDeviceMute(AudioDevice device, bool mute)
    {
        Endpoint endpoint;
        lock (_lock)
        {
            endpoint = Find(device?.ID);
            if (endpoint.Muted == mute) return;
            endpoint.Muted = mute;
        }

        VolumeChanged?.Invoke(this, new AudioDeviceVolumeEventArgs(mute, endpoint.Volume, endpoint.Id));
    }

    public IEnumerable<AudioSession> GetSessions(string deviceId)
    {
        lock (_lock)
        {
            Find(deviceId);
            return [];
        }
    }

    public void SetAudioDeviceAsDefault(string id, DeviceDefaultRoles role)
    {
        Endpoint endpoint;
        lock (_lock)
        {
            endpoint = Find(id);
            if (_defaults.TryGetValue((endpoint.DataFlow, role), out var current) && current == id) return;
            _defaults[(endpoint.DataFlow, role)] = id;
        }

        DefaultDeviceEvent?.Invoke(this, new DefaultDeviceEventArgs(id, role, endpoint.DataFlow));
    }

    public void SetDeviceState(string id, bool isEnabled)
    {
        var state = isEnabled ? State.Active : State.Disabled;
        lock (_lock)
        {
            var endpoint = Find(id);
            if (endpoint.State == state) return;
            endpoint.State = state;
        }

        DeviceStateEvent?.Invoke(this, new DeviceStateEventArgs(id, state));
    }

    private void Add(string id, string name, DeviceDataFlow dataFlow, DeviceRole role, int channels) =>
        _endpoints.Add(id, new Endpoint { Id = id, Name = name, DataFlow = dataFlow, Role = role, Channels = channels });

    private Endpoint Find(string id) =>
        id is not null && _endpoints.TryGetValue(id, out var endpoint)
            ? endpoint
            : throw new ArgumentException($"No audio endpoint has the id {id}", nameof(id));

    /// <summary>
    /// A copy, so callers that mark the device do not change the endpoint. DefaultRole holds every
    /// role the device is the default of.
    /// </summary>
    private AudioDevice ToAudioDevice(Endpoint endpoint) => new()
    {
        ID = endpoint.Id,
        FriendlyName = endpoint.Name,
        DataFlow = endpoint.DataFlow,
        Role = endpoint.Role,
        Channels = endpoint.Channels,
        State = endpoint.State,
        DefaultRole = _defaults
            .Where(d => d.Key.Item1 == endpoint.DataFlow && d.Value == endpoint.Id)
            .Aggregate(default(DeviceDefaultRoles), (roles, d) => roles | d.Key.Item2),
    };

    private sealed class Endpoint
    {
        public string Id { get; init; }
        public string Name { get; init; }
        public DeviceDataFlow DataFlow { get; init; }
        public DeviceRole Role { get; init; }
        public int Channels { get; init; }
        public State State { get; set; } = State.Active;
        public float Volume { get; set; } = 1f;
        public bool Muted { get; set; }
    }
}
