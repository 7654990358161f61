using QuaraTix.Interop.Services.Models;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Follows changes in device state and in the default device after Register, until Unregister
    /// is called.
    /// </summary>
    public interface IAudioDeviceStatusService
    {
        /// <summary>
        /// Registers this instance.
        /// </summary>
        void Register();

        /// <summary>
        /// Unregisters this instance.
        /// </summary>
        void Unregister();

        /// <summary>
        /// Called when device state change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DeviceStateEventArgs"/> instance containing the event data.</param>
        void OnDeviceStateEvent(object sender, DeviceStateEventArgs e);

        /// <summary>
        /// Called when default audio device change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DefaultDeviceEventArgs"/> instance containing the event data.</param>
        void OnDefaultDeviceEvent(object sender, DefaultDeviceEventArgs e);
    }
}
