/*
 * Loads a plugin assembly into its own collectible load context, so it can be unloaded later, and
 * resolves the plugin's managed and native dependencies from the plugin's location.
 */
using System.Reflection;
using System.Runtime.Loader;

namespace GG.Services.DeviceModuleLoader;

public class PluginLoadContext : AssemblyLoadContext
{
    private readonly AssemblyDependencyResolver _resolver;

    public PluginLoadContext(string pluginPath) : base(isCollectible: true)
    {
        // The resolver reads the dependency information that sits beside the given plugin path.
        _resolver = new AssemblyDependencyResolver(pluginPath);
    }

    public Assembly Load(string pluginAssemblyPath)
    {
        return LoadFromAssemblyPath(pluginAssemblyPath);
    }

    protected override Assembly? Load(AssemblyName assemblyName)
    {
        var assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
        if (assemblyPath != null)
        {
            return LoadFromAssemblyPath(assemblyPath);
        }

        // Returning null lets the default context supply the assembly, such as a shared framework
        // one.
        return null;
    }

    protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
    {
        var libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
        if (libraryPath != null)
        {
            return LoadUnmanagedDllFromPath(libraryPath);
        }

        // Zero falls back to the runtime's default native library search.
        return IntPtr.Zero;
    }
}
