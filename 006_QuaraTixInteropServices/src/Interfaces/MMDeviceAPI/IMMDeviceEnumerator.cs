namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI
{
    public interface IMMDeviceEnumerator
    {
        /// <summary>
        /// Throws when no endpoint has this id.
        /// </summary>
        IMMDevice GetDevice(string id);
    }
}
