using QuaraTix.Interop.Services.MMDeviceAPI;
using QuaraTix.Interop.Services.Services.StreamRedirection;

namespace QuaraTix.Interop.Services.Interfaces.StreamRedirection;

public interface IDeviceRecorder
{
    event DeviceRecorder.CaptureDataAvailableHandler DataAvailable;

    void Start(string deviceId, WaveFormat format);

    void Stop();
}
