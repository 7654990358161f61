/*
 * Starts the installer through a Windows service by running sc.exe "start" with the service name
 * and arguments for the install path, data path, installer file name and checksum. Flags append
 * optional arguments. The call blocks until sc.exe exits, and its exit code is not read. sc.exe is
 * located under the system root on each launch, and the launch throws if it is not found.
 */
using GG.Models.AppUpdate.WindowsService;
using GG.Services.ApplicationConfiguration;
using GG.Services.Utilities;
using SteelSeries.GG.Logging;
using System.Diagnostics;
using System.IO.Abstractions;

namespace GG.Services.AppUpdate.WindowsService;

public class WindowsServiceLauncher : IWindowsServiceLauncher
{
    /// <summary>
    /// Passed to sc.exe as the service to start, so it must equal the name the service is
    /// registered under.
    /// </summary>
    private const string UpdateServiceProxyName = "SteelSeriesGGUpdateServiceProxy";
    private readonly IFileSystem _fileSystem;
    private readonly IApplicationConfigurationService _applicationConfigurationService;
    private readonly IInjectableProcess _injectableProcess;

    public WindowsServiceLauncher(IFileSystem fileSystem,
        IApplicationConfigurationService applicationConfigurationService,
        IInjectableProcess injectableProcess)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
        _injectableProcess = injectableProcess ?? throw new ArgumentNullException(nameof(injectableProcess));
    }

    // LaunchInstallerWithUpdateService launches the installer wrapped by the installer update windows service
    public void LaunchInstallerWithUpdateService(string updaterPath, string checksum, UpdateServiceFlags flags)
    {
        // build up the command for 'sc.exe', it is done in string format it is context dependent
        // https://docs.microsoft.com/en-us/windows/win32/services/sc-start
        // C:\Windows\System32\sc.exe start SteelSeriesGGUpdateServiceProxy <service_args> -- <program_args>
        // <service_args> separated by spaces " "
        var scManagerPath = GetServiceControlManagerPath();
        // Each element is passed as a separate argument, so paths containing spaces stay whole.
        // Only the installer's file name is passed, not its folder.
        var args = new[]
        {
            "start",
            UpdateServiceProxyName,
            "--installPath",
            _applicationConfigurationService.InstallPath,
            "--dataPath",
            _applicationConfigurationService.DataPath,
            "--installPackageName",
            Path.GetFileName(updaterPath),
            "--checksum",
            checksum,
            "--forceStartCore"
        };

        // Optional arguments go after "--forceStartCore": "--openFrontend" unless SkipOpenFrontend
        // is set, and "--silentInstallerUpdate" when requested.
        if (!flags.SkipOpenFrontend)
        {
            args = [..args, "--openFrontend"];
        }

        if (flags.SilentInstallerUpdate)
        {
            args = [..args, "--silentInstallerUpdate"];
        }

        var startInfo = new ProcessStartInfo(scManagerPath, args);
        var process = _injectableProcess.NewProcess();
        process.StartInfo = startInfo;
        process.Start();
        // Blocks the caller until sc.exe exits. Its exit code is not inspected, so a failed
        // service start raises nothing here.
        process.WaitForExit();
    }

    // getServiceControlManagerPath reads any Windows paths to try and locate 'sc.exe'
    // sc.exe should be locatable on any Windows system
    private string GetServiceControlManagerPath()
    {
        // Falls back to C:\Windows when SYSTEMROOT is not set.
        var systemRoot = Environment.GetEnvironmentVariable("SYSTEMROOT") ?? "C:\\Windows";

        var system32Path = Path.Combine(systemRoot, @"System32\sc.exe");
        if (_fileSystem.File.Exists(system32Path))
        {
            return system32Path;
        }

        // Checked only when System32 has no sc.exe.
        var sysWow64Path = Path.Combine(systemRoot, @"SysWOW64\sc.exe");
        if (_fileSystem.File.Exists(sysWow64Path))
        {
            return sysWow64Path;
        }

        // This is not caught in LaunchInstallerWithUpdateService, so it reaches the caller before
        // any process starts.
        throw new FileNotFoundException("could not find sc.exe in system directories");
    }
}
