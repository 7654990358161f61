/*
 * Stores stream redirection settings: one device ID per redirection, an enabled flag per
 * redirection and device role pair, and a single stream monitoring flag.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;

namespace QuaraTix.Services.Redirections
{
    public interface IStreamRedirectionRepository
    {
        public string GetDeviceId(StreamRedirectionId id);

        public void SetDeviceId(StreamRedirectionId id, string deviceId);

        public bool IsEnabled(StreamRedirectionId id, DeviceRole role);

        public void SetIsEnabled(StreamRedirectionId id, DeviceRole role, bool isEnabled);

        bool IsStreamMonitoringEnabled { get; set; }
    }
}
