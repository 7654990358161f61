using QuaraTix.Models.Features;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Device metadata comes from outside, and Dispose should release what Register set up.
    /// </summary>
    public interface IDeviceMetadataService: IDisposable
    {
        /// <summary>
        /// Initialize the service (external communication and event subscribe)
        /// </summary>
        void Register();

        /// <summary>
        /// Occurs when the device metadata is updated.
        /// </summary>
        public event EventHandler<EventArgs> MetadataUpdated;

        /// <summary>
        /// Gets the features for a given device id
        /// </summary>
        /// <param name="device">The device id</param>
        HashSet<Feature> GetFeaturesForDevice(string device);
    }
}
