/*
 * Lists device volumes and sets one device's volume by its string device ID.
 */
using QuaraTix.Models.Volumes.Socket;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    public interface IVolumeService
    {
        public List<DeviceVolume> GetDeviceVolumes();

        public float SetDeviceVolume(string deviceId, float volume);
    }
}
