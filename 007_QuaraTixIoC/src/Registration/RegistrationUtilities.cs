using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace QuaraTix.IoC.Registration
{
    /// <summary>
    /// Provides utility methods for legwork involved in registering types.
    /// </summary>
    public static class RegistrationUtilities
    {
        /// <summary>
        /// Gets a list of Assemblies that statically referenced by Sonar Bridge itself.
        /// </summary>
        public static IEnumerable<Assembly> GetSonarAssemblies()
        {
            // Only references whose full name has a Sonar or QuaraTix root are followed, so
            // assemblies reached only through other libraries are never found.
            return GetAssemblies(IsSonarAssembly);
        }

        /// <summary>
        /// Gets a list of Assemblies that match a selection function.
        /// </summary>
        public static IEnumerable<Assembly> GetAssemblies(Func<AssemblyName, bool> selectAssembly)
        {
            ArgumentNullException.ThrowIfNull(selectAssembly, nameof(selectAssembly));

            return GetAssemblyIterator(selectAssembly);
        }

        /// <summary>
        /// Returns whether or not the namespace is a Sonar Namespace.
        /// </summary>
        public static bool IsSonarNamespace(string @namespace)
        {
            // The root is the text before the first dot; a null namespace gives null, which
            // matches neither name.
            var rootNameSpace = @namespace?.Split('.')[0];
            return rootNameSpace == "Sonar"
                || rootNameSpace == "QuaraTix";
        }

        /// <summary>
        /// Returns whether or not the namespace is a standard <see cref="System"/> namespace.
        /// </summary>
        public static bool IsStandardNamespace(string @namespace)
        {
            var rootNameSpace = @namespace?.Split('.')[0];
            return rootNameSpace == "System"
                || rootNameSpace == "Microsoft";
        }

        /// <summary>
        /// Attempts to determine if an assembly is a Sonar-owned assembly by checking its name.
        /// </summary>
        private static bool IsSonarAssembly(AssemblyName assemblyName)
        {
            var fullName = assemblyName?.FullName;
            return IsSonarNamespace(fullName);
        }

        /// <summary>
        /// Recursively discovers referenced assemblies for the entry assembly and yields each unprocessed
        /// matched assembly.
        /// </summary>
        private static IEnumerable<Assembly> GetAssemblyIterator(Func<AssemblyName, bool> selectAssembly)
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // Names are recorded as they are pushed, so an assembly referenced by several others
            // is loaded and yielded once.
            var processedAssemblies = new List<string> { entryAssembly.FullName };
            var discoveredAssemblies = new System.Collections.Generic.Stack<Assembly>();
            discoveredAssemblies.Push(entryAssembly);

            do
            {
                // Stack order makes the walk depth-first; the entry assembly comes first and is
                // yielded even if the selector would reject it.
                var assembly = discoveredAssemblies.Pop();
                yield return assembly;

                // Where is evaluated lazily, so the processed check sees names added earlier in
                // the same foreach and drops duplicate references within one assembly.
                var referenceNames = assembly.GetReferencedAssemblies()
                    .Where(reference => !processedAssemblies.Contains(reference.FullName) && selectAssembly(reference));
                foreach (var reference in referenceNames)
                {
                    // Loading happens during enumeration, so a missing referenced assembly throws
                    // from the caller's loop rather than from GetAssemblies.
                    var referenceAssembly = Assembly.Load(reference);
                    discoveredAssemblies.Push(referenceAssembly);
                    processedAssemblies.Add(reference.FullName);
                }
            }
            while (discoveredAssemblies.Count > 0);
        }
    }
}
