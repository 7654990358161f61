using System;
using System.IO;

namespace AimTrainer.Launcher.Utilities
{
    public static class AppUtility
    {
        /// <summary>
        /// GG's server address, as GG hands it to its sub-apps in GG_SERVER_ADDRESS (read on every
        /// call), without a trailing slash; null when it is not set.
        /// </summary>
        public static string GetServerEndpoint()
        {
            return Environment.GetEnvironmentVariable("GG_SERVER_ADDRESS")?.TrimEnd('/');
        }

        /// <summary>
        /// The launcher's own folder under the system temp folder, created when missing.
        /// </summary>
        public static string TempFolderPath
        {
            get
            {
                var path = Path.Combine(Path.GetTempPath(), "AimTrainer.Launcher");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
