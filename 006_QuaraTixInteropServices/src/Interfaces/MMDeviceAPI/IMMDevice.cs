using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI
{
    public interface IMMDevice
    {
        string ID { get; }

        DeviceDataFlow DataFlow { get; }

        /// <summary>
        /// A new, not yet initialized client on each read.
        /// </summary>
        IAudioClient AudioClient { get; }
    }
}
