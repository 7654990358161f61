using GG.IoC.Assemblies;
using GG.IoC.Attributes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace GG.IoC.Extensions;

/// <summary>
/// Extensions to the ServiceProvider
/// </summary>
[ExcludeFromCodeCoverage]
public static class ServiceProviderExtensions
{
    /// <summary>
    /// Creates an instance of the type using a constructor that can be satisfied by the given parameters and any dependencies that can be resolved by the service provider
    /// </summary>
    /// <typeparam name="T">Type of object to create</typeparam>
    /// <param name="services"></param>
    /// <param name="parameters">Any required parameters</param>
    /// <returns>Instance of the type</returns>
    public static T CreateInstance<T>(this IServiceProvider services, params object[] parameters)
        where T : class => ActivatorUtilities.CreateInstance<T>(services, parameters);

    /// <summary>
    /// Registers all implementations of an interface in the entry assembly and all Assemblies it references that
    /// belong to the GG namespace.
    /// </summary>
    public static IServiceCollection AddGGByConventions(this IServiceCollection services) =>
        AddGGByConventions(services, RegistrationUtilities.GetGGAssemblies());

    /// <summary>
    /// Registers all implementations of an interface in all provided Assemblies.
    /// </summary>
    public static IServiceCollection AddGGByConventions(this IServiceCollection services, IEnumerable<Assembly> assemblies)
    {
        // Only public, non-abstract classes with exactly one usable constructor are kept.
        // Interfaces in System or Microsoft namespaces are dropped. The primary interface is the
        // one named "I" plus the class name, e.g. class Foo and IFoo. Classes that have a primary
        // interface are registered first.
        foreach (var type in assemblies
            .SelectMany(a => a.GetExportedTypes(), (a, type) => (assembly: a, type))
            .Where(c => c.type.IsClass && IsConstructible(c.type, services))
            .SelectMany(c => c.type.GetInterfaces(), (c, @interface) => (type: c.type, @interface))
            .Where(c => !RegistrationUtilities.IsStandardNamespace(c.@interface.Namespace ?? ""))
            .GroupBy(c => c.type, c => (@interface: c.@interface, primary: c.@interface.Name == ("I" + c.type.Name)))
            .OrderByDescending(hasPrimary => hasPrimary.Any(@interface => @interface.primary))
            .Select(interfaces => (type: interfaces.Key, interfaces: interfaces.ToList())))
        {
            switch (type.interfaces.Count)
            {
                // Non-primary interfaces forward to the primary registration, so every interface
                // resolves to the same singleton. With no primary interface, none of them is
                // registered.
                case > 1:
                    var primaryInterface = type.interfaces
                        .Where(i => i.primary)
                        .Select(i => i.@interface)
                        .FirstOrDefault();

                    foreach (var i in type.interfaces)
                    {
                        if (i.primary)
                        {
                            // TryAdd keeps any registration that already exists for the primary
                            // interface, so earlier explicit registrations take precedence.
                            services.TryAddSingleton(i.@interface, type.type);
                        }
                        else
                        {
                            if (primaryInterface is not null)
                            {
                                // Plain Add, so several classes can contribute to the same
                                // secondary interface, and injecting IEnumerable of it returns
                                // them all.
                                services.AddSingleton(i.@interface, provider => provider.GetRequiredService(primaryInterface));
                            }
                        }
                    }

                    break;

                case 1:
                    var (serviceType, isPrimary) = type.interfaces.Single();
                    if (isPrimary)
                    {
                        services.TryAddSingleton(serviceType, type.type);
                    }
                    else
                    {
                        // A lone non-primary interface is added even if it is already registered.
                        // Resolving the single service then returns the last registration.
                        services.AddSingleton(serviceType, type.type);
                    }

                    break;
            }
        }

        return services;
    }

    private static Boolean IsConstructible(ParameterInfo parameterInfo, IServiceCollection services)
    {
        var type = parameterInfo.ParameterType;

        // Only interface parameters count. A parameter of a GG namespace is assumed to be
        // registered by this scan. IEnumerable of anything resolves, even when it is empty. Any
        // other interface must already be in the collection when the scan runs, so registration
        // order matters.
        return type is { IsInterface: true } &&
            (RegistrationUtilities.IsGGNamespace(type.Namespace ?? "") ||
            IsIEnumerable(type) ||
            services.Any(sd => sd.ServiceType == type));
    }

    private static Boolean IsConstructible(ConstructorInfo constructor, IServiceCollection services) =>
       Array.TrueForAll(constructor.GetParameters(), p => IsConstructible(p, services));

    private static Boolean IsConstructible(Type type, IServiceCollection services)
    {
        // Constructors marked TestOnlyConstructor are ignored. With none left, the class is skipped
        // because no usable public constructor exists. With several left, exactly one must qualify, so the
        // container never has to choose between them.
        return type is { IsAbstract: false, IsPublic: true } &&
            type.GetConstructors().Where(c => !IsTestOnly(c)).ToArray() is var constructors &&
            (constructors.Length switch
            {
                0 => false,
                1 => IsConstructible(constructors.Single(), services),
                _ => constructors.Count(c => IsConstructible(c, services)) == 1
            });
    }

    private static Boolean IsIEnumerable(Type type) =>
        type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>);

    private static Boolean IsTestOnly(ConstructorInfo constructor) => constructor.GetCustomAttribute<TestOnlyConstructorAttribute>() is not null;
}
