// Registers the operating-system stand-ins of this folder in place of GG's Windows implementations.
// GG's start calls it before its convention scan when not on Windows; the scan then keeps these
// registrations (it adds a class under its own interface only where none is registered).
using GG.Interop.Services.Crypto;
using GG.Interop.Services.InputLib;
using GG.Interop.Services.PowerEvents;
using GG.Interop.Services.ProcessManagement;
using GG.Interop.Services.Taskbar;
using GG.Interop.Services.Version;
using GG.Interop.Services.VolumeManagement;
using GG.Interop.Services.WindowEvents;
using GG.Interop.Services.WindowManagement;
using GG.Interop.Services.WindowsUtility;
using GG.Interop.Services.WinIO;
using GG.Interop.Services.WinVerify;
using GG.Services.AppWindowParser;
using Microsoft.Extensions.DependencyInjection;

namespace OSStandIns;

public static class OSStandInsServiceCollectionExtensions
{
    public static IServiceCollection AddOperatingSystemStandIns(this IServiceCollection services) => services
        .AddSingleton<IInputLibInteropService, InputLibStandIn>()
        .AddSingleton<IWindowManagementService, WindowManagementStandIn>()
        .AddSingleton<IWindowsTaskbarService, TaskbarStandIn>()
        .AddSingleton<IWindowsPowerManagement, PowerManagementStandIn>()
        .AddSingleton<IWindowsUtilityService, WindowsUtilityStandIn>()
        .AddSingleton<IWindowEventsService, WindowEventsStandIn>()
        .AddSingleton<IFocusWindowEventsService, FocusWindowEventsStandIn>()
        .AddSingleton<IProcessManagementService, ProcessManagementStandIn>()
        .AddSingleton<IWindowsVersion, WindowsVersionStandIn>()
        .AddSingleton<IVolumeManagementService, VolumeManagementStandIn>()
        .AddSingleton<IWinIOService, WinIOStandIn>()
        .AddSingleton<IWinVerifyService, WinVerifyStandIn>()
        .AddSingleton<ICryptoService, CryptoStandIn>()
        .AddSingleton<IAppxInstallLocationService, AppxInstallLocationStandIn>();
}
