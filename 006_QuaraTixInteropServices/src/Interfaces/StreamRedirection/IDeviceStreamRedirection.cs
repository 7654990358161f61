namespace QuaraTix.Interop.Services.Interfaces.StreamRedirection;

/// <summary>
/// Copies the audio of one device to a render device until stopped.
/// </summary>
public interface IDeviceStreamRedirection
{
    void Start(string sourceDeviceId, string destinationRenderDeviceId);

    void Stop();
}
