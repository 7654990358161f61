using Newtonsoft.Json;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.DeviceRouting
{
    /// <summary>
    /// The audio sessions playing on one device, as sent to the front end.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public record DeviceAudioSessions(
        string DeviceId,
        DeviceRole Role,
        DeviceDataFlow DataFlow,
        IEnumerable<AudioSession> AudioSessions);
}
