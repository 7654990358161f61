using System;

namespace QuaraTix.IoC
{
    /// <summary>
    /// Provides a mechanism through which the implementation for a service can be swapped out at runtime.
    /// </summary>
    public interface IServiceProvider<TService>
      where TService : class
    {
        /// <summary>
        /// Retrieves the current implementation for the configured service.
        /// </summary>
        TService GetService();

        /// <summary>
        /// Switches the configured service provider to use the specified type as the service implementation.
        /// </summary>
        void Use<TImplementation>() where TImplementation : TService;
    }
}
