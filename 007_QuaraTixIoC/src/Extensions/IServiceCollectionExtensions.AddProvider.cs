/*
 * Registers TService so that each resolution goes through one singleton
 * IServiceProvider<TService>, whose Use call can switch the implementation at runtime.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace QuaraTix.IoC.Extensions
{
    public static partial class IServiceCollectionExtensions
    {
        /// <summary>
        ///Adds a service provider to the dependency injection container. This allows for runtime implementation swapping.
        /// </summary>
        public static IServiceCollection AddProvider<TService, TImplementation>(this IServiceCollection services)
          where TService : class
          where TImplementation : TService
        {
            // Drops earlier TService registrations, so only the forwarding factory below remains.
            services.RemoveAll<TService>();

            // ActivatorUtilities passes TImplementation as the default-implementation Type
            // argument.
            services.AddSingleton<IServiceProvider<TService>>(provider =>
                provider.CreateInstance<ServiceProvider<TService>>(typeof(TImplementation)));

            // Transient, so every resolution follows the latest Use. The implementation type must
            // itself be registered, or GetRequiredService throws.
            services.AddTransient<TService>(provider => provider
                .GetRequiredService<IServiceProvider<TService>>()
                .GetService());

            return services;
        }
    }
}
