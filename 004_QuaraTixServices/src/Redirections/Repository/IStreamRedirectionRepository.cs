/*
 * Persists stream redirection settings: a device id per StreamRedirectionId, an enabled flag per
 * id and DeviceRole, and the stream monitoring toggle.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Services.Redirections.Repository;

public interface IStreamRedirectionRepository
{
    string GetDeviceId(StreamRedirectionId id);
    void SetDeviceId(StreamRedirectionId id, string deviceId);
    bool IsEnabled(StreamRedirectionId id, DeviceRole role);
    void SetIsEnabled(StreamRedirectionId id, DeviceRole role, bool isEnabled);
    bool IsStreamMonitoringEnabled { get; set; }
}
