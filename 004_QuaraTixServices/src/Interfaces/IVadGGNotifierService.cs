/*
 * Contract for building and sending an app status, and for starting or stopping change monitoring.
 */
using QuaraTix.Models.Events.Status;

namespace QuaraTix.Services.Interfaces;

public interface IVadGGNotifierService
{
    bool IsEnabled { get; set; }
    AppStatus GetStatus();
    void SendStatus();
    void StartEventMonitoring();
    void StopEventMonitoring();
}
