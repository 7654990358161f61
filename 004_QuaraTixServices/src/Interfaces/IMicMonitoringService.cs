using System;

namespace QuaraTix.Services.Interfaces;

/// <summary>
/// Service to record the audio from the active render device (Game or Media) and play it to the active capture device (Mic)
/// </summary>
public interface IMicMonitoringService : IDisposable
{
    /// <summary>
    /// Indicate if the recording is in progress
    /// </summary>
    bool IsRecording { get; }

    /// <summary>
    /// Returns true when recording started.
    /// </summary>
    bool StartRecord();
    /// <summary>
    /// Stops the recording.
    /// </summary>
    void StopRecord();
}
