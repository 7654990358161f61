/*
 * Reports the Windows version from RtlGetVersion and the process architecture from the runtime.
 * Each comes through an injected wrapper, so both can be replaced in tests.
 */
using GG.Interop.Services.Version;
using static GG.Interop.Services.WindowsAPI.Ntdll;
using SteelSeries.GG.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace GG.Services.OSInfo
{
    public class OSInfoService : IOSInfoService
    {
        private readonly IWindowsVersion _windowsVersion;
        private readonly IRuntimeInformationProvider _runtimeInformationProvider;
        private readonly ILogger _logger;

        public OSInfoService(IWindowsVersion windowsVersion, IRuntimeInformationProvider runtimeInformationProvider, ILogger logger)
        {
            _windowsVersion = windowsVersion ?? throw new ArgumentNullException(nameof(windowsVersion));
            _runtimeInformationProvider = runtimeInformationProvider ?? throw new ArgumentNullException(nameof(runtimeInformationProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public string GetOSVersion()
        {
            RtlOsVersionInfo versionInfo = new();
            int result = _windowsVersion.RtlGetVersion(out versionInfo);
            // A nonzero status is only logged; the string is still built from the struct the call
            // filled in.
            if (result != 0)
            {
                _logger.Error($"error getting OS version: 0x{result:X08}");
            }

            // Formats the version as major.minor.build, e.g. 10.0.22631.
            return $"{versionInfo.DwMajorVersion}.{versionInfo.DwMinorVersion}.{versionInfo.DwBuildNumber}";
        }

        /// <summary>
        /// This is the running process's architecture, which can differ from the OS's, e.g. an x86
        /// process on 64-bit Windows.
        /// </summary>
        public Architecture GetOSArch()
        {
            return _runtimeInformationProvider.ProcessArchitecture;
        }
    }

    [ExcludeFromCodeCoverage]
    public class RuntimeInformationProvider : IRuntimeInformationProvider
    {
        public Architecture ProcessArchitecture => RuntimeInformation.ProcessArchitecture;
    }
}
