/*
 * Event data for routing a process's audio from a source device to a target device, with HasFailed
 * marking an unsuccessful attempt.
 */
namespace QuaraTix.Models.Events.AudioSessions;

public class AudioSessionRoutedEventArgs(int processId, string sourceDeviceId, string targetDeviceId, bool hasFailed)
    : EventArgs
{
    public int ProcessId { get; set; } = processId;

    public string SourceDeviceId { get; set; } = sourceDeviceId;

    public string TargetDeviceId { get; set; } = targetDeviceId;

    public bool HasFailed { get; set; } = hasFailed;
}
