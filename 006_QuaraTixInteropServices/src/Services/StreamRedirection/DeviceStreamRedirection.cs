/*
 * Forwards audio from a source device to a render device. The recorder captures in the player's
 * mix format, and each captured buffer is copied and queued on the player.
 */
using QuaraTix.Interop.Services.Interfaces.StreamRedirection;
using QuaraTix.Logging;
using System;

namespace QuaraTix.Interop.Services.Services.StreamRedirection;

public class DeviceStreamRedirection : IDeviceStreamRedirection
{
    private readonly IDeviceRecorder _deviceRecorder;
    private readonly IDevicePlayer _devicePlayer;
    private readonly ILogger _logger;

    public DeviceStreamRedirection(IDeviceRecorder recorder, IDevicePlayer player, ILogger logger)
    {
        _deviceRecorder = recorder ?? throw new ArgumentNullException(nameof(recorder));
        _devicePlayer = player ?? throw new ArgumentNullException(nameof(player));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Start(string sourceDeviceId, string destinationRenderDeviceId)
    {
        // The handler is attached before either device starts. If a start fails, the error is
        // logged and Stop detaches the handler and stops both devices.
        _deviceRecorder.DataAvailable += OnAudioAvailable;

        try
        {
            _devicePlayer.Start(destinationRenderDeviceId);

            // Capturing in the player's mix format means the queued bytes need no conversion
            // before playback.
            _deviceRecorder.Start(sourceDeviceId, _devicePlayer.GetMixFormat()!);
        }
        catch (Exception e)
        {
            _logger.Information(e, "Could not start stream redirection");

            Stop();
        }
    }

    public void Stop()
    {
        _deviceRecorder.DataAvailable -= OnAudioAvailable;

        _deviceRecorder.Stop();
        _devicePlayer.Stop();
    }

    private void OnAudioAvailable(ReadOnlySpan<byte> buffer)
    {
        // The copy is needed because the span is valid only during this callback.
        _devicePlayer.Enqueue(buffer.ToArray(), buffer.Length);
    }
}
