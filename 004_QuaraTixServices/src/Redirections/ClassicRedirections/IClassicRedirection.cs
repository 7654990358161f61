/*
 * One classic redirection with an id, a target data flow and an analytics id. It holds a nullable
 * device id, validates candidate ids, reports whether it is running, and applies classic mode
 * according to whether it is started.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Services.Redirections.ClassicRedirections;

public interface IClassicRedirection
{
    RedirectionId Id { get; }
    DeviceDataFlow TargetDataFlow { get; }
    string AnalyticId { get; }
    string? GetDeviceId();
    void SetDeviceId(string? deviceId);
    bool IsRunning();
    void ApplyClassicModeRedirection(bool isStarted);
    void SendDeviceIdAnalytics();
    void ValidateDeviceId(string? deviceId);
}
