/*
 * Per-device feature lookup with a change event. Register must be called before any updates
 * arrive.
 */
using QuaraTix.Models.Features;
using System.Collections.Generic;
using System;

namespace QuaraTix.Services.DeviceMetadatas
{
    public interface IDeviceMetadataService : IDisposable
    {
        event EventHandler<EventArgs> MetadataUpdated;

        void Register();

        HashSet<Feature> GetFeaturesForDevice(string device);
    }
}
