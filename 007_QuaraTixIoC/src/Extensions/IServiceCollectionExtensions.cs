using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using QuaraTix.IoC.Attributes;
using QuaraTix.IoC.Registration;

namespace QuaraTix.IoC.Extensions
{
    /// <summary>
    /// Provides extension methods on <see cref="IServiceCollection"/> to manage service registration.
    /// </summary>
    public static partial class IServiceCollectionExtensions
    {
        /// <summary>
        /// Inspects the assemblies statically referenced by Sonar to discover types to register as
        /// <see cref="Microsoft.Extensions.DependencyInjection.ServiceLifetime.Singleton"/>s. For a given class, all public/exposed interfaces that have not already been registered are registered.
        /// </summary>
        public static IServiceCollection AddSonarByConventions(this IServiceCollection services)
        {
            return AddSonarByConventions(services, RegistrationUtilities.GetSonarAssemblies());
        }

        /// <summary>
        /// Inspects the specified set of assemblies to discover types to register as
        /// <see cref="Microsoft.Extensions.DependencyInjection.ServiceLifetime.Singleton"/>s. For a given class, all public/exposed interfaces that have not already been registered are registered.
        /// </summary>
        /// <remarks>It is the responsbility of the caller to ensure that the specified set of assemblies references the types to register as passing Sonar root assemblies will not work.</remarks>
        public static IServiceCollection AddSonarByConventions(this IServiceCollection services, IEnumerable<Assembly> assemblies)
        {
            var implementations = from assembly in assemblies
                                  from type in assembly.GetExportedTypes()
                                  select new { assembly, type };

            var interfaceMappings = from implementation in implementations
                                    from @interface in implementation.type.GetInterfaces()
                                    where !RegistrationUtilities.IsStandardNamespace(@interface.Namespace)
                                    let hasPreferredName = @interface.Name == "I" + implementation.type.Name
                                    select new { implementation = implementation.type, @interface, hasPreferredName };

            // Add a translate from each service to it's concrete singleton
            var registrations = from types in interfaceMappings
                                where types.implementation.IsClass
                                   && IsConstructible(types.implementation, services)
                                group (@interface: types.@interface, hasPreferredName: types.hasPreferredName) by types.implementation into interfaces
                                orderby interfaces.Any(@interface => @interface.hasPreferredName) descending
                                select new
                                {
                                    ImplementationType = interfaces.Key,
                                    ServiceTypes = interfaces.ToList()
                                };
            foreach (var spec in registrations)
            {
                var servicesRegisteredCount = spec.ServiceTypes.Count;
                if (servicesRegisteredCount == 1)
                {
                    var (serviceType, hasPreferredName) = spec.ServiceTypes.Single();
#if DEBUG
                    LogSonarDIAnalysis($"Registering singleton type {spec.ImplementationType.FullName} as service {serviceType.FullName}");
#endif
                    if (hasPreferredName)
                    {
                        services.TryAddSingleton(serviceType, spec.ImplementationType);
                    }
                    else
                    {
                        // This should be safe because we would always expect this to be the primary interface for this class.
                        services.AddSingleton(serviceType, spec.ImplementationType);
                    }
                }
                else if (servicesRegisteredCount > 1)
                {
                    // For types that need to be registered as more than one service, some
                    // special accomondations need to be made, We lookup the interface that
                    // follows naming conventions. This interface is registered as a singleton
                    // and the other interfaces are registered using a factory that forwards
                    // the type.
                    var primaryInterface = spec.ServiceTypes
                        .Where(i => i.hasPreferredName)
                        .Select(i => i.@interface)
                        .FirstOrDefault();

                    foreach (var (serviceType, hasPreferredName) in spec.ServiceTypes)
                    {
                        if (hasPreferredName)
                        {
#if DEBUG
                            LogSonarDIAnalysis($"Registering singleton type {spec.ImplementationType.FullName} as preferred service {serviceType.FullName}");
#endif
                            services.TryAddSingleton(serviceType, spec.ImplementationType);
                        }
                        else if (primaryInterface != null)
                        {
#if DEBUG
                            LogSonarDIAnalysis($"Registering factory for type {spec.ImplementationType.FullName} as service {serviceType.FullName}. Use interface {primaryInterface.FullName} instead.");
#endif
                            services.AddSingleton(serviceType, provider => provider.GetRequiredService(primaryInterface));
                        }
                        else
                        {
#if DEBUG
                            LogSonarDIAnalysis($"Skipping registration for type {spec.ImplementationType.FullName} as service {serviceType.FullName}. Implementation does not implement any concrete interfaces.");
#endif
                        }
                    }
                }
            }

            return services;
        }

        /// <summary>
        /// Adds a singleton to the service collection by type, delegating the constructor to a passed function in case manual control is needed.
        /// </summary>
        public static IServiceCollection AddSingletonFromActivator<TInterface, TImplementation>(this IServiceCollection services, params object[] parameters)
          where TInterface : class
          where TImplementation : class, TInterface
        {
            return services.AddSingleton<TInterface, TImplementation>(provider => provider.CreateInstance<TImplementation>(parameters));
        }

        /// <summary>
        /// Platform development debug feature.
        /// </summary>
        public static IServiceCollection PrintSonarRegisteredServices(this IServiceCollection services)
        {
            return services;
        }

        /// <summary>
        /// Determines if a class is suitable for registration. A class is registerable when
        /// <list type="bullet">
        /// <item>Is not an interface</item>
        /// <item>Is not abstract</item>
        /// <item>Is public / exposed</item>
        /// <item>Has a single public non-test only constructor</item>
        /// <item>Is constructable with the DI container</item>
        /// </list>
        /// </summary>
        private static bool IsConstructible(Type type, IServiceCollection services)
        {
            if (!type.IsAbstract
             && type.IsPublic
             && type.GetConstructors().Where(c => !IsTestOnly(c)).ToArray() is var ctors)
            {
                return ctors.Length switch
                {
                    0 => true,
                    1 => IsConstructible(ctors.Single(), services),
                    _ => ctors.Count(c => IsConstructible(c, services)) == 1
                };
            }

            return false;
        }

        private static bool IsConstructible(ConstructorInfo constructor, IServiceCollection services)
        {
            return Array.TrueForAll(constructor.GetParameters(), p => IsConstructible(p, services));
        }

        /// <summary>
        /// Determines whether the DI container can create a type dependent upon this parameter.
        /// </summary>
        private static bool IsConstructible(ParameterInfo parameterInfo, IServiceCollection services)
        {
            var type = parameterInfo.ParameterType;
            return type.IsInterface
                && (RegistrationUtilities.IsSonarNamespace(type.Namespace)
                 || IsIEnumerable(type)
                 || services.Any(sd => sd.ServiceType == type));
        }

        private static bool IsIEnumerable(Type type)
        {
            return type.IsGenericType
                && type.GetGenericTypeDefinition() == typeof(IEnumerable<>);
        }

        [Conditional("DEBUG")]
        private static void ValidateSinglePreferredAttribute(Type type)
        {
            if (type.GetConstructors().Count(IsPreferred) > 1)
            {
                throw new InvalidOperationException($"Class {type.FullName} has multiple preferred constructors");
            }
        }

        private static bool IsTestOnly(ConstructorInfo constructor)
        {
            return constructor.GetCustomAttribute<TestOnlyConstructorAttribute>() != null;
        }

        private static bool IsPreferred(ConstructorInfo constructor)
        {
            return constructor.GetCustomAttribute<PreferredDIConstructorAttribute>() != null;
        }

        [Conditional("LOG_SONAR_DI_ANALYSIS")]
        private static void LogSonarDIAnalysis(string message) => Console.WriteLine(message);
    }
}
