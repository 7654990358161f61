/*
 * Stores volume and mute values under two kinds of key: classic values keyed by device role alone,
 * and stream values keyed by stream redirection ID plus device role.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;

namespace QuaraTix.Services.Redirections
{
    public interface IVolumeRepository
    {
        public void SetClassicVolume(DeviceRole role, float volume);

        public void SetStreamVolume(StreamRedirectionId id, DeviceRole role, float volume);

        public void SetClassicMute(DeviceRole role, bool mute);

        public void SetStreamMute(StreamRedirectionId id, DeviceRole role, bool mute);

        /// <summary>
        /// Volumes are plain floats, and this contract fixes no range for them.
        /// </summary>
        public float GetClassicVolume(DeviceRole role);

        public float GetStreamVolume(StreamRedirectionId id, DeviceRole role);

        public bool GetClassicMute(DeviceRole role);

        public bool GetStreamMute(StreamRedirectionId id, DeviceRole role);
    }
}
