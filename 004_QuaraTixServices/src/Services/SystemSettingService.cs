/*
 * Opens a Windows Settings page for a requested setting through IOperatingSystem.Start, choosing
 * the URI from the reported OS version. For AudioApplicationVolume it opens the apps-volume page
 * when both version checks pass and the sound page otherwise; if starting fails, it opens the root
 * settings URI.
 */
using System;

using QuaraTix.Models.SystemSettings;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.OperatingSystem
{
    public class SystemSettingService : ISystemSettingService
    {
        private const string AUDIO_APPLICATION_VOLUME_PROCESS_PATH = "ms-settings:apps-volume";
        private const string AUDIO_APPLICATION_VOLUME_FALLBACK_PROCESS_PATH = "ms-settings:sound";
        private const string SETTINGS_PROCESS_PATH = "ms-settings:";

        private const int WINDOWS_10_VERSION_MAJOR = 10;
        private const int WINDOWS_RS4_BUILD_NUMBER = 18362;
                    
        private readonly IOperatingSystem _operatingSystem;

        public SystemSettingService(IOperatingSystem operatingSystem)
        {
            _operatingSystem = operatingSystem ?? throw new ArgumentNullException(nameof(operatingSystem));
        }

        public void Show(SystemSettingId id)
        {
            try
            {
                // AudioApplicationVolume is the only id handled; any other id is rejected.
                if (id is SystemSettingId.AudioApplicationVolume)
                {
                    // Major and Build are compared separately, so a 10.x version whose build is
                    // below WINDOWS_RS4_BUILD_NUMBER still gets the sound page.
                    if (_operatingSystem.Version.Major >= WINDOWS_10_VERSION_MAJOR && _operatingSystem.Version.Build >= WINDOWS_RS4_BUILD_NUMBER)
                    {
                        _ = _operatingSystem.Start(AUDIO_APPLICATION_VOLUME_PROCESS_PATH);
                    }
                    else
                    {
                        _ = _operatingSystem.Start(AUDIO_APPLICATION_VOLUME_FALLBACK_PROCESS_PATH);
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(id));
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // The exception is rethrown so an unsupported id reaches the caller instead of
                // being swallowed by the general catch below.
                throw;
            }
            catch (Exception)
            {
                // This fallback start sits outside the try, so if it fails too, its exception
                // propagates to the caller.
                _ = _operatingSystem.Start(SETTINGS_PROCESS_PATH);
            }
        }
    }
}
