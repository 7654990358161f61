using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Represents an interface for managing VADs (Virtual Audio Devices) in the Sonar system.
    /// </summary>
    public interface IVADService
    {
        /// <summary>
        /// Sets up the classic VADs (Virtual Audio Devices) based on the current state of the Sonar system.
        /// </summary>
        /// <remarks>
        /// This method is typically called during the initialization of the Sonar system to ensure that the VADs are set up correctly.
        /// </remarks>
        void SetupClassicVads();
        /// <summary>
        /// Returns the classic virtual devices to their default configuration.
        /// </summary>
        void DefaultClassicVADs();
        /// <summary>
        /// Turns off every virtual device.
        /// </summary>
        void DisableAllVads();
        /// <summary>
        /// Enabling applies to a role; IsEnabled also takes the data flow, so a role's input and
        /// output are queried separately.
        /// </summary>
        void SetEnabled(DeviceRole role, bool isEnabled);
        bool IsEnabled(DeviceRole role, DeviceDataFlow dataFlow);

        void Register();

        void Unregister();

        /// <summary>
        /// Reports whether the device endpoints are configured.
        /// </summary>
        bool AreEndpointsConfigured();
    }
}
