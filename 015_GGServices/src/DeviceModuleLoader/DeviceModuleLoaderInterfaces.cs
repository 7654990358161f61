/*
 * Declares two contracts for device modules. The loader initializes asynchronously, loads and
 * unloads modules for a DeviceInterfaceInfo, and locks or unlocks modules by id string. The
 * repository stores a locked flag for each module id. Loading is keyed by device interface, while
 * locking is keyed by module id.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using GG.Logging;
using GG.Services.ApplicationConfiguration;
using GG.Services.DeviceModuleLoader.ModuleAcquisitionService;
using GG.Services.DeviceModuleLoader.ModuleInformationService;
using GG.Services.HttpClients;
using GG.Services.Locales;
using GG.Services.ApplicationSettings;
using GG.Services.OverlayNotification;
using GG.Services.Shutdown;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using SteelSeries.GG.DeviceIO;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface;

namespace GG.Services.DeviceModuleLoader;

public interface IDeviceModuleLoader
{
    Task Initialize();
    Task LoadModule(DeviceInterfaceInfo deviceInterface);
    Task UnloadModule(DeviceInterfaceInfo deviceInterface);

    void LockModule(string moduleId);
    void UnlockModule(string moduleId);
    /// <summary>
    /// Each entry pairs a module id with its lock flag and an engine id that may be null.
    /// </summary>
    IReadOnlyList<(string ModuleId, bool IsModuleLocked, int? EngineId)> GetLockedModules();
}

public interface IDeviceModuleLocksRepository
{
    IEnumerable<(string ModuleID, bool Locked)> GetDeviceModuleLocks();
    void SetLocked(string moduleID, bool isLocked);
}
