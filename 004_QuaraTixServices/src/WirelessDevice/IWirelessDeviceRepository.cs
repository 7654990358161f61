namespace QuaraTix.Services.WirelessDevice
{
    /// <summary>
    /// Interface for a repository that manages wireless devices.
    /// </summary>
    public interface IWirelessDeviceRepository
    {
        /// <summary>
        /// Checks if a device with the specified ID is stored in the repository.
        /// </summary>
        /// <param name="id">The ID of the device.</param>
        /// <returns>True if the device is stored, false otherwise.</returns>
        bool IsStored(string id);

        /// <summary>
        /// Stores a device with the specified MMDevice ID in the repository.
        /// </summary>
        /// <param name="mmDeviceId">The MMDevice ID of the device.</param>
        void Store(string mmDeviceId);
    }
}
