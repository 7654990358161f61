using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace GG.IoC.Assemblies;

[ExcludeFromCodeCoverage]
public static class RegistrationUtilities
{
    /// <summary>
    /// Retrieves the entry assembly and all GG assemblies it references.
    /// </summary>
    /// <returns>List of GG assemblies</returns>
    public static IEnumerable<Assembly> GetGGAssemblies() => GetAssemblies(IsGGAssembly);

    /// <summary>
    /// Retrieves the entry assembly and all assemblies it references, directly or indirectly,
    /// that pass the filter.
    /// 
    /// This is important to make sure APIs and other extension assemblies are loaded.
    /// </summary>
    /// <param name="selectAssembly">Filter to determine if you want to include an assembly</param>
    public static IEnumerable<Assembly> GetAssemblies(Func<AssemblyName, Boolean> selectAssembly)
    {
        // The check runs here because the iterator body is deferred, so a null filter fails at the
        // call rather than on first enumeration.
        ArgumentNullException.ThrowIfNull(selectAssembly);

        return GetAssemblyIterator(selectAssembly);
    }

    /// <summary>
    /// The first segment must match exactly. "GGX.Core" is not matched, and a null namespace
    /// gives false.
    /// </summary>
    public static Boolean IsGGNamespace(String? @namespace) => @namespace?.Split('.')[0] == "GG";

    public static Boolean IsStandardNamespace(String? @namespace) =>
        (@namespace?.Split('.')[0]) is "System" or "Microsoft";

    /// <summary>
    /// FullName starts with the simple name followed by a comma. Splitting on '.' still yields the
    /// first dotted segment, for example "GG" from "GG.Core, Version=…".
    /// </summary>
    private static Boolean IsGGAssembly(AssemblyName? assemblyName) =>
        IsGGNamespace(assemblyName?.FullName ?? "");

    private static IEnumerable<Assembly> GetAssemblyIterator(Func<AssemblyName, Boolean> selectAssembly)
    {
        var entryAssembly = Assembly.GetEntryAssembly();
        // Without an entry assembly, for example under some hosts, nothing is returned.
        if (entryAssembly is null || entryAssembly.FullName is null)
        {
            yield break;
        }

        var processedAssemblies = new List<String> { entryAssembly.FullName };
        var discoveredAssemblies = new Stack<Assembly>();

        discoveredAssemblies.Push(entryAssembly);

        do
        {
            var assembly = discoveredAssemblies.Pop();
            yield return assembly;

            // Names are marked as processed when pushed, so each assembly is loaded and yielded
            // once even if several assemblies reference it. Traversal is depth-first through the
            // stack. A filtered-out reference stops the walk, so assemblies reachable only through
            // it are skipped.
            foreach (var (referencedAssembly, innerAssembly) in assembly.GetReferencedAssemblies()
                .Where(reference => !processedAssemblies.Contains(reference.FullName) && selectAssembly(reference))
                .Select(reference => (referencedAssembly: reference, innerAssembly: Assembly.Load(reference))))
            {
                discoveredAssemblies.Push(innerAssembly);
                processedAssemblies.Add(referencedAssembly.FullName);
            }
        } while (discoveredAssemblies.Count > 0);
    }
}
