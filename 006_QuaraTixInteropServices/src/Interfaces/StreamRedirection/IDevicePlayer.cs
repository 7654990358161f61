using QuaraTix.Interop.Services.MMDeviceAPI;

namespace QuaraTix.Interop.Services.Interfaces.StreamRedirection;

public interface IDevicePlayer
{
    void Start(string deviceId);

    void Stop();

    int Enqueue(byte[] buffer, int bytesCount);

    WaveFormat? GetMixFormat();
}
