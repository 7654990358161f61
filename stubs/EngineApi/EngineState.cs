// Stand-in for the audio engine's device state (the engine program is not here): the devices read
// from the devices file, and what QuaraTix posts to the engine API, kept in memory while it runs.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace EngineApi
{
    public record SubAppFeatures(string SubAppName, string SubAppMode, string[] Features);

    /// <summary>
    /// One device of the devices file: its engine id and name, the audio endpoints (mmDevice ids)
    /// it exposes, whether it is wireless and connected, and its features.
    /// </summary>
    public record Device(
        int Id,
        string Name,
        string FullName,
        string ImageUrl,
        bool IsWireless,
        bool IsConnected,
        string[] MmDevices,
        string[] SupportedFeatures,
        SubAppFeatures[] SupportedSubAppFeatures);

    public record DevicesFile(Device[] Devices);

    public record Setting(string Type, string Current, bool? Mute, float? Volume);

    /// <summary>
    /// Settings sent for a device by name, such as "audio_path" or "headphone_out".
    /// </summary>
    public record DeviceSettingsRequest(string Device, Dictionary<string, Setting> Settings);

    public class EngineState
    {
        private readonly object _lock = new object();
        private readonly Device[] _devices;
        private readonly Dictionary<string, JsonArray> _subAppActions = new Dictionary<string, JsonArray>();
        private readonly Dictionary<string, Dictionary<string, Setting>> _deviceSettings = new Dictionary<string, Dictionary<string, Setting>>();
        private readonly Dictionary<string, JsonNode> _deviceFunctions = new Dictionary<string, JsonNode>();

        public EngineState(string devicesPath)
        {
            var file = JsonSerializer.Deserialize<DevicesFile>(File.ReadAllText(devicesPath), new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip });
            _devices = file?.Devices ?? Array.Empty<Device>();
        }

        /// <summary>
        /// GET v1/connectedDevices: every device, with the snake_case names the engine client reads.
        /// </summary>
        public object ConnectedDevices() => new
        {
            devices = _devices.Select(d => new
            {
                id = d.Id,
                name = d.Name,
                full_name = d.FullName,
                imageUrl = d.ImageUrl,
                supportedSubAppFeatures = d.SupportedSubAppFeatures ?? Array.Empty<SubAppFeatures>(),
            }),
        };

        /// <summary>
        /// GET v1/wirelessDeviceConnectionStatus: the wireless devices, each with its endpoints.
        /// </summary>
        public object WirelessDeviceConnectionStatus() => new
        {
            devices = _devices.Where(d => d.IsWireless).Select(d => new
            {
                deviceName = d.Name,
                mmDevices = d.MmDevices ?? Array.Empty<string>(),
                isConnected = d.IsConnected,
            }),
        };

        /// <summary>
        /// GET v1/mmDevicesMetadata: one entry per endpoint, naming the device that exposes it.
        /// </summary>
        public object MmDevicesMetadata() => new
        {
            devices = _devices.SelectMany(d => (d.MmDevices ?? Array.Empty<string>()).Select(mmDeviceId => new
            {
                deviceId = d.Id,
                mmDeviceId,
                deviceName = d.Name,
                supportedFeatures = d.SupportedFeatures ?? Array.Empty<string>(),
            })),
        };

        /// <summary>
        /// POST /v2/subAppActions: the posted list replaces the sub-app's earlier one. Null when
        /// the body names no sub-app.
        /// </summary>
        public JsonObject SetSubAppActions(JsonObject body)
        {
            if (body?["subAppName"] is not JsonValue nameValue || !nameValue.TryGetValue(out string subAppName))
            {
                return null;
            }

            var actions = body["actions"] is JsonArray posted ? (JsonArray)posted.DeepClone() : new JsonArray();
            lock (_lock)
            {
                _subAppActions[subAppName] = actions;
                return new JsonObject { ["subAppName"] = subAppName, ["actions"] = actions.DeepClone() };
            }
        }

        /// <summary>
        /// POST v1/device/settings: each posted setting is merged into the device's stored one,
        /// the values left out keep theirs. Null for a device name the engine does not have.
        /// </summary>
        public object SetDeviceSettings(DeviceSettingsRequest request)
        {
            if (!_devices.Any(d => d.Name == request.Device))
            {
                return null;
            }

            lock (_lock)
            {
                if (!_deviceSettings.TryGetValue(request.Device, out var settings))
                {
                    settings = _deviceSettings[request.Device] = new Dictionary<string, Setting>();
                }

                foreach (var (key, setting) in request.Settings ?? new Dictionary<string, Setting>())
                {
                    if (setting is null)
                    {
                        continue;
                    }

                    settings[key] = settings.TryGetValue(key, out var stored)
                        ? new Setting(setting.Type ?? stored.Type, setting.Current ?? stored.Current, setting.Mute ?? stored.Mute, setting.Volume ?? stored.Volume)
                        : setting;
                }

                return new { device = request.Device, settings = new Dictionary<string, Setting>(settings) };
            }
        }

        /// <summary>
        /// POST /device/{id}/deviceFunction/{feature}: stores the posted value of the device's
        /// function (such as "sidetone-enabled"). Null for a device id the engine does not have.
        /// </summary>
        public JsonObject SetDeviceFunction(int id, string feature, JsonObject body)
        {
            if (!_devices.Any(d => d.Id == id))
            {
                return null;
            }

            var value = body?["value"]?.DeepClone();
            lock (_lock)
            {
                _deviceFunctions[$"{id}/{feature}"] = value;
                return new JsonObject { ["device"] = id, ["feature"] = feature, ["value"] = value?.DeepClone() };
            }
        }
    }
}
