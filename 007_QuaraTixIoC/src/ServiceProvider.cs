using System;
using Microsoft.Extensions.DependencyInjection;

namespace QuaraTix.IoC
{
    /// <summary>
    /// Provides a mechanism through which the implementation for a service can be swapped out at
    /// runtime, which is useful when user preferences need to be respected.
    /// </summary>
    /// <remarks>The service being provided needs to be registered with the container as a singleton. Also, a
    /// service of this type should not be directly injected into another service. Inject the service instance
    /// exported from this instead.</remarks>
    public class ServiceProvider<TService> : IServiceProvider<TService>
      where TService : class
    {
        /// <summary>
        /// Resolves the current implementation on every call, so a later Use takes effect on the
        /// next GetService without rebuilding the container.
        /// </summary>
        private readonly System.IServiceProvider _services;
        private Type _implementationType;

        public ServiceProvider(System.IServiceProvider services, Type defaultImplementation)
        {
            _services = services ?? throw new ArgumentNullException(nameof(services));
            // Not checked for null; GetService fails until Use supplies a type.
            _implementationType = defaultImplementation;
        }

        /// <inheritdoc/>
        public void Use<TImplementation>()
          where TImplementation : TService
        {
            _implementationType = typeof(TImplementation);
        }

        /// <inheritdoc/>
        public TService GetService()
        {
            // The implementation type itself must be registered, because it is resolved by type,
            // not through TService.
            return _services.GetRequiredService(_implementationType) as TService;
        }
    }
}
