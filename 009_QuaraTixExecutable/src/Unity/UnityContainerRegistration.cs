/*
 * Registers container types from a list of assemblies, keeping only assemblies whose simple name
 * contains "QuaraTix" or "Sonar". Program calls it for the startup batch and for each assembly
 * loaded later.
 */
using QuaraTix.IoC.UnityRegistration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace QuaraTix.Executable.Unity
{
    public static class UnityContainerRegistration
    {
        public static void RegisterAssemblies(List<Assembly> assemblies)
        {
            if(assemblies == null)
            {
                throw new ArgumentNullException(nameof(assemblies), "assemblies can't be null");
            }

            RegisterTypesForAssemblies(assemblies);
        }

        private static void RegisterTypesForAssemblies(IList<Assembly> assemblies)
        {
            foreach(Assembly assemblyToLoad in assemblies)
            {
                string assemblyName = assemblyToLoad.GetName().Name;
                IEnumerable<Type> classesFromAssembly = UnityRegistrationUtilities.GetClassesFromAssembly(assemblyToLoad);

                // Contains is an ordinal, case-sensitive check, so "quaratix" would not match.
                // Classes are read from every assembly but registered only for matching names.
                if(assemblyName.Contains("QuaraTix") || assemblyName.Contains("Sonar"))
                {
                    UnityRegistrationUtilities.RegisterTypes(classesFromAssembly);
                }
            }
        }
    }
}
