/*
 * Loads device plugin assemblies when a matching device interface appears. Connections come from
 * the IIOLib event or from the Initialize pass over devices already present. Each is matched
 * against the modules manifest, where the first matching module wins; its files are acquired, and
 * its DLL is loaded into a dedicated PluginLoadContext that instantiates one class implementing
 * IDeviceModuleInterfaceV1. Modules can be locked by ID. A locked module still has its path cached
 * but is not loaded, and unlocking loads it if the path is known. Lock state is persisted through
 * the repository, and all dictionaries are guarded by _moduleLock. Load, unload, lock and unlock
 * changes are broadcast to the service connection group with an optional engine ID.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using GG.Services.DeviceModuleLoader.ModuleAcquisitionService;
using GG.Services.DeviceModuleLoader.ModuleInformationService;
using GG.Services.EventManager;
using Microsoft.Extensions.DependencyInjection;
using SteelSeries.GG.DeviceIO;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.Logging;
using SteelSeries.GG.DeviceModuleInterface;
using GG.Models.Exceptions;
using GG.Models.Eventing;
using GG.Models.WebSocket.Events;
using GG.Services.Socket.Server;

namespace GG.Services.DeviceModuleLoader;

public class DeviceModuleLoader : IDeviceModuleLoader
{
    private readonly IDeviceModuleLocksRepository _deviceModuleLocksRepository;
    private readonly IModuleInformationService _moduleInformationService;
    private readonly IModuleAcquisitionService _moduleAcquisitionService;
    private readonly IIOLib _ioLib;
    private readonly IServiceProvider _serviceProvider;
    private readonly IEventManagerService _eventManagerService;
    private readonly ILogger _logger;
    /// <summary>
    /// Keyed by module ID; a key is present only while that module's assembly is loaded, and its
    /// context is what gets unloaded later.
    /// </summary>
    private readonly Dictionary<string, PluginLoadContext> _loadedPluginContexts = new();
    /// <summary>
    /// Full DLL path per module ID. It is set after acquisition even when the module is locked and
    /// removed when the device interface is unloaded, so its presence tells UnlockModule whether a
    /// load is possible.
    /// </summary>
    private readonly Dictionary<string, string> _pluginPaths = new();
    /// <summary>
    /// In-memory mirror of the repository's lock states, seeded in the constructor. It holds every
    /// module ID seen so far, locked or not.
    /// </summary>
    private readonly Dictionary<string, bool> _lockedPlugins = new();
    /// <summary>
    /// Guards all three dictionaries. C# lock is re-entrant on the same thread, so the private
    /// helpers can lock again while a public method already holds it.
    /// </summary>
    private readonly object _moduleLock = new();

    // Used by the websocket service to link module with WingmanEngine
    private static readonly ReadOnlyDictionary<string, int> s_moduleToEngineID = new( new Dictionary<string, int>
    {
        { "apex_pro_tkl_wireless_2024", 328 },
    } );

    public DeviceModuleLoader( IDeviceModuleLocksRepository deviceModuleLocksRepository,
                               IModuleInformationService moduleInformationService,
                               IModuleAcquisitionService moduleAcquisitionService,
                               IIOLib ioLib,
                               IServiceProvider serviceProvider,
                               IEventManagerService eventManagerService,
                               ILogger logger )
    {
        _deviceModuleLocksRepository = deviceModuleLocksRepository ?? throw new ArgumentNullException( nameof( deviceModuleLocksRepository ) );
        _moduleInformationService = moduleInformationService ?? throw new ArgumentNullException( nameof( moduleInformationService ) );
        _moduleAcquisitionService = moduleAcquisitionService ?? throw new ArgumentNullException( nameof( moduleAcquisitionService ) );
        _ioLib = ioLib ?? throw new ArgumentNullException( nameof( ioLib ) );
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException( nameof( serviceProvider ) );
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException( nameof( eventManagerService ) );
        _logger = logger ?? throw new ArgumentNullException( nameof( logger ) );

        // Load stored lock state and register future device interface connection events.
        foreach ( var (moduleId, isLocked) in _deviceModuleLocksRepository.GetDeviceModuleLocks() )
        {
            _lockedPlugins[moduleId] = isLocked;
        }

        // Subscribing only after the stored lock states are seeded means the first connection
        // event already sees persisted locks. Events may arrive before Initialize is ever called.
        _ioLib.DeviceInterfaceConnected += OnDeviceInterfaceConnected;
    }

    public async Task Initialize()
    {
        // This initializer catches modules for devices that were connected before service startup.
        // It is safe to call more than once because load and unload operations are idempotent at the module level.
        IEnumerable<DeviceInfo> connectedDevices;
        try
        {
            connectedDevices = _ioLib.GetDevices();
        }
        catch ( InvalidOperationException exception )
        {
            // IIOLib can be initialized in a background service, so initializer may run before it's ready.
            _logger.Debug( exception, "[DeviceModuleLoader] Unable to enumerate device interfaces because IOLib is not initialized yet. Skipping initialization pass." );
            return;
        }

        var handlers = new List<Task>();

        foreach ( var connectedInterface in connectedDevices )
        {
            DeviceInterfaceInfo connectedInterfaceInfo = ToDeviceInterfaceInfo( connectedInterface );
            _logger.Debug( $"[DeviceModuleLoader] Found connected interface during initialization for VID=0x{connectedInterfaceInfo.Vid:X4}, PID=0x{connectedInterfaceInfo.Pid:X4}, Usage=0x{connectedInterfaceInfo.Usage:X4}, UsagePage=0x{connectedInterfaceInfo.UsagePage:X4}, InterfaceNum={connectedInterfaceInfo.InterfaceNum?.ToString() ?? "null"}." );
            // Handlers start concurrently. Each catches its own exceptions, so WhenAll completes
            // even when one device's module fails to load.
            handlers.Add( HandleDeviceInterfaceConnectedAsync( connectedInterfaceInfo ) );
        }

        await Task.WhenAll( handlers ).ConfigureAwait( false );
    }

    public async Task LoadModule( DeviceInterfaceInfo deviceInterface )
    {
        // The manifest is awaited before taking _moduleLock, because an await cannot appear inside
        // a lock block.
        ModulesManifest manifest = await _moduleInformationService.GetModulesManifest().ConfigureAwait( false );
        // If several modules list a matching interface, only the first in manifest order is used.
        ModuleInfo? module = manifest.Modules.FirstOrDefault( m => m.SupportedDeviceInterfaces.Any( moduleDeviceInterface => IsMatchingDeviceInterface( moduleDeviceInterface, deviceInterface ) ) );

        if ( module is null )
        {
            _logger.Debug( $"[DeviceModuleLoader] No module found in manifest for VID=0x{deviceInterface.Vid:X4}, PID=0x{deviceInterface.Pid:X4}, Usage=0x{deviceInterface.Usage:X4}, UsagePage=0x{deviceInterface.UsagePage:X4}, InterfaceNum={deviceInterface.InterfaceNum?.ToString() ?? "null"}. Skipping load." );
            return;
        }

        string moduleId = module.Id;

        lock ( _moduleLock )
        {
            // Guarantees _lockedPlugins has the key before the indexer read below, which would
            // otherwise throw KeyNotFoundException for a new module.
            CreateLockEntry( moduleId );

            // A second interface of an already loaded module (for example, another interface
            // number matched by a wildcard entry) ends here without re-acquiring.
            if ( _loadedPluginContexts.ContainsKey( moduleId ) )
            {
                _logger.Debug( $"[DeviceModuleLoader] Module '{moduleId}' is already loaded." );
                return;
            }

            _logger.Debug( $"[DeviceModuleLoader] Loading module '{module.Id}' (version {module.Version}) for VID=0x{deviceInterface.Vid:X4}, PID=0x{deviceInterface.Pid:X4}, Usage=0x{deviceInterface.Usage:X4}, UsagePage=0x{deviceInterface.UsagePage:X4}, InterfaceNum={deviceInterface.InterfaceNum?.ToString() ?? "null"}." );

            var modulePath = string.Empty;
            try
            {
                _logger.Debug( $"[DeviceModuleLoader] Acquiring module '{module.Id}' (version {module.Version})." );
                // Acquisition runs while _moduleLock is held, so every other load, unload, lock or
                // unlock call waits for it. Exceptions other than DeviceModuleNotFoundException
                // propagate to the caller.
                modulePath = _moduleAcquisitionService.AcquireModule( module );
                _logger.Debug( $"[DeviceModuleLoader] Successfully acquired module '{module.Id}' at path '{modulePath}'." );
            }
            catch ( DeviceModuleNotFoundException exception )
            {
                _logger.Error( exception, $"[DeviceModuleLoader] Failed to acquire module '{module.Id}'." );
                return;
            }

            string dllPath = Path.Combine( modulePath, moduleId + ".dll" );
            // The path is cached before the lock check so that UnlockModule can load this module
            // later without a new connection event.
            _pluginPaths[moduleId] = dllPath;

            if ( _lockedPlugins[moduleId] )
            {
                _logger.Debug( $"[DeviceModuleLoader] Module '{moduleId}' is locked, do not load." );
                return;
            }

            // Re-enters _moduleLock and reads the path just cached.
            LoadPluginContext( moduleId );
        }
    }

    public async Task UnloadModule( DeviceInterfaceInfo deviceInterface )
    {
        ModulesManifest manifest = await _moduleInformationService.GetModulesManifest().ConfigureAwait( false );
        // Uses the same first-match rule as LoadModule, so a connect/disconnect pair resolves to
        // the same module.
        ModuleInfo? module = manifest.Modules.FirstOrDefault( m => m.SupportedDeviceInterfaces.Any( moduleDeviceInterface => IsMatchingDeviceInterface( moduleDeviceInterface, deviceInterface ) ) );

        if ( module is null )
        {
            _logger.Warning( $"[DeviceModuleLoader] Tried to unload a module not found in manifest for VID=0x{deviceInterface.Vid:X4}, PID=0x{deviceInterface.Pid:X4}, Usage=0x{deviceInterface.Usage:X4}, UsagePage=0x{deviceInterface.UsagePage:X4}, InterfaceNum={deviceInterface.InterfaceNum?.ToString() ?? "null"}." );
            return;
        }

        string moduleId = module.Id;

        lock ( _moduleLock )
        {
            // Even an unload of a never-loaded module creates and persists an unlocked entry for
            // it.
            CreateLockEntry( moduleId );

            // Only unload if the module is currently loaded.
            UnloadPluginContext( moduleId );
            // Once the path is forgotten, a later UnlockModule will not load the module until the
            // device connects again.
            _pluginPaths.Remove( moduleId );
        }
    }

    public void LockModule( string moduleId )
    {
        lock ( _moduleLock )
        {
            CreateLockEntry( moduleId );

            // Only the unlocked-to-locked transition does any work. Locking an already locked
            // module persists nothing and sends no event.
            if ( !_lockedPlugins[moduleId] )
            {
                _lockedPlugins[moduleId] = true;
                _deviceModuleLocksRepository.SetLocked( moduleId, isLocked: true );

                // If the module was loaded, a DeviceModuleUnloaded message goes out before
                // DeviceModuleLocked.
                UnloadPluginContext( moduleId );
                _eventManagerService.SendMessage(
                    DeviceModuleLocked.Build( moduleId, GetEngineId( moduleId ) ),
                    ConnectionGroup.Service
                );
            }
        }
    }

    public void UnlockModule( string moduleId )
    {
        lock ( _moduleLock )
        {
            CreateLockEntry( moduleId );

            if ( _lockedPlugins[moduleId] )
            {
                _lockedPlugins[moduleId] = false;
                _deviceModuleLocksRepository.SetLocked( moduleId, isLocked: false );

                // The path exists only while the device interface is connected and its module was
                // acquired; otherwise unlocking just records the state.
                if ( _pluginPaths.ContainsKey( moduleId ) )
                {
                    LoadPluginContext( moduleId );
                }

                // The Unlocked message is sent whether or not a load happened. When a load did
                // succeed, its DeviceModuleLoaded message precedes this one.
                _eventManagerService.SendMessage(
                    DeviceModuleUnlocked.Build( moduleId, GetEngineId( moduleId ) ),
                    ConnectionGroup.Service
                );
            }
        }
    }

    /// <summary>
    /// New module IDs default to unlocked, and that default is also written to the repository, so
    /// stored state lists every module seen. Every caller here already holds _moduleLock, and the
    /// inner lock simply re-enters it.
    /// </summary>
    private void CreateLockEntry( string moduleId )
    {
        lock ( _moduleLock )
        {
            // Ensure the lock state exists for newly detected modules.
            if ( !_lockedPlugins.ContainsKey( moduleId ) )
            {
                _lockedPlugins[moduleId] = false;
                _deviceModuleLocksRepository.SetLocked( moduleId, isLocked: false );
            }
        }
    }

    private void OnDeviceInterfaceConnected( object? sender, DeviceInterfaceConnectedEventArgs e )
    {
        _logger.Debug( $"[DeviceModuleLoader] Detected device interface connection: '{e.DeviceInfo.ProductName}'. Attempting to load module." );
        DeviceInterfaceInfo connectedInterface = ToDeviceInterfaceInfo( e.DeviceInfo );
        // The task is discarded so the event handler returns at once.
        // HandleDeviceInterfaceConnectedAsync catches everything, so no unobserved fault escapes.
        _ = HandleDeviceInterfaceConnectedAsync( connectedInterface );
    }

    private async Task HandleDeviceInterfaceConnectedAsync( DeviceInterfaceInfo connectedInterface )
    {
        _logger.Debug( $"[DeviceModuleLoader] Handling device interface connection for VID=0x{connectedInterface.Vid:X4}, PID=0x{connectedInterface.Pid:X4}, Usage=0x{connectedInterface.Usage:X4}, UsagePage=0x{connectedInterface.UsagePage:X4}, InterfaceNum={connectedInterface.InterfaceNum?.ToString() ?? "null"}." );

        try
        {
            // LoadModule handles DeviceModuleNotFoundException only around acquisition. If it is
            // raised elsewhere in LoadModule, it lands here at debug level.
            await LoadModule( connectedInterface ).ConfigureAwait( false );
        }
        catch ( DeviceModuleNotFoundException exception )
        {
            _logger.Debug( exception, "[DeviceModuleLoader] No matching module found for connected interface." );
        }
        catch ( Exception exception )
        {
            // Every other failure is logged and not rethrown, so neither the event path nor
            // Initialize's WhenAll sees a faulted task.
            _logger.Error( exception, "[DeviceModuleLoader] Failed handling interface connection." );
        }
    }

    private static DeviceInterfaceInfo ToDeviceInterfaceInfo( DeviceInfo deviceInfo )
    {
        // InterfaceNum is always filled for connected interfaces, so the null wildcard can only
        // come from the manifest side of IsMatchingDeviceInterface.
        return new DeviceInterfaceInfo
        {
            Vid = deviceInfo.Vid,
            Pid = deviceInfo.Pid,
            Usage = deviceInfo.Usage,
            UsagePage = deviceInfo.UsagePage,
            InterfaceNum = (int)deviceInfo.InterfaceNumber,
        };
    }

    private static bool IsMatchingDeviceInterface( DeviceInterfaceInfo manifestInterface, DeviceInterfaceInfo connectedInterface )
    {
        // Vid, Pid, Usage and UsagePage must all be equal. A null manifest InterfaceNum matches
        // any interface, while a manifest InterfaceNum of 1 matches a connected 1 but not a
        // connected 2.
        return manifestInterface.Vid == connectedInterface.Vid &&
               manifestInterface.Pid == connectedInterface.Pid &&
               manifestInterface.Usage == connectedInterface.Usage &&
               manifestInterface.UsagePage == connectedInterface.UsagePage &&
               ( manifestInterface.InterfaceNum is null || manifestInterface.InterfaceNum == connectedInterface.InterfaceNum );
    }

    private void LoadPluginContext( string moduleId )
    {
        var moduleInterfaceType = typeof( IDeviceModuleInterfaceV1 );

        lock ( _moduleLock )
        {
            if ( !_pluginPaths.TryGetValue( moduleId, out var pluginPath ) )
            {
                _logger.Error( $"{moduleId} does not have a cached path to load." );
                return;
            }

            _logger.Debug( $"[DeviceModuleLoader] Loading plugin assembly from '{pluginPath}'." );

            // A fresh context per load means that loading again after an unload loads the assembly
            // anew.
            var loadContext = new PluginLoadContext( pluginPath );
            Assembly pluginAssembly = loadContext.Load( pluginPath );
            // The context is registered before the scan, and it is removed again below if no
            // usable type is found.
            _loadedPluginContexts[moduleId] = loadContext;

            var loaded = false;
            // Types are taken in GetExportedTypes order. The first one that passes all checks is
            // instantiated and the loop breaks, so at most one module instance is created per
            // load.
            foreach ( var type in pluginAssembly.GetExportedTypes() )
            {
                if ( !type.IsClass || type.IsNotPublic || type.IsAbstract )
                {
                    _logger.Debug( $"[DeviceModuleLoader] Skipping type '{type.FullName}' because it is not a public non-abstract class." );
                    continue;
                }

                if ( !moduleInterfaceType.IsAssignableFrom( type ) )
                {
                    _logger.Debug( $"[DeviceModuleLoader] Skipping type '{type.FullName}' because it does not implement '{moduleInterfaceType.FullName}'." );
                    continue;
                }

                // ActivatorUtilities supplies the constructor arguments from _serviceProvider. The
                // pattern check also skips a null result.
                if ( ActivatorUtilities.CreateInstance( _serviceProvider, type ) is not IDeviceModuleInterfaceV1 instance )
                {
                    _logger.Debug( $"[DeviceModuleLoader] Failed to create module instance for type '{type.FullName}'." );
                    continue;
                }

                instance.Initialize();
                loaded = true;
                _logger.Debug( $"[DeviceModuleLoader] Initialized module type '{type.FullName}' for '{moduleId}'." );
                // DeviceModuleLoaded is sent only after the instance's Initialize has returned.
                _eventManagerService.SendMessage(
                    DeviceModuleLoaded.Build( moduleId, GetEngineId( moduleId ) ),
                    ConnectionGroup.Service
                );
                break;
            }

            if ( !loaded )
            {
                _logger.Debug( $"[DeviceModuleLoader] No loadable module type implementing '{moduleInterfaceType.FullName}' was found for '{moduleId}'. Unloading module." );
                // Removing the entry keeps the module from counting as loaded, so a later call can
                // try again.
                _loadedPluginContexts.Remove( moduleId );
                loadContext.Unload();
            }
        }
    }

    private void UnloadPluginContext( string moduleId )
    {
        lock ( _moduleLock )
        {
            // Remove with an out value both tests for and detaches the context. An ID that is not
            // loaded does nothing and sends no event.
            if ( _loadedPluginContexts.Remove( moduleId, out var loadContext ) )
            {
                _logger.Debug( $"[DeviceModuleLoader] Unloading module '{moduleId}'." );
                loadContext.Unload();
                _eventManagerService.SendMessage(
                    DeviceModuleUnloaded.Build( moduleId, GetEngineId( moduleId ) ),
                    ConnectionGroup.Service
                );
            }
        }
    }

    /// <summary>
    /// Takes a module ID and returns the corresponding WingmanEngine ID, or null if no mapping exists.
    /// </summary>
    /// <returns>nullable engine ID</returns>
    private static int? GetEngineId( string moduleId )
    {
        if ( s_moduleToEngineID.TryGetValue( moduleId, out var engineId ) )
        {
            return engineId;
        }

        return null;
    }

    public IReadOnlyList<(string ModuleId, bool IsModuleLocked, int? EngineId)> GetLockedModules()
    {
        lock ( _moduleLock )
        {
            var lockedModules = new List<(string ModuleId, bool IsModuleLocked, int? EngineId)>();

            // Every known module is listed, including unlocked ones; IsModuleLocked carries the
            // actual state.
            lockedModules.AddRange( _lockedPlugins.Select( moduleLocked =>
                (ModuleId: moduleLocked.Key, IsModuleLocked: moduleLocked.Value, EngineId: GetEngineId( moduleLocked.Key )) ) );

            // The result is a new collection built under the lock, so callers can enumerate it
            // while lock changes continue.
            return [ .. lockedModules ];
        }
    }
}
