using System;
using Microsoft.Extensions.DependencyInjection;

namespace QuaraTix.IoC.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="IServiceProvider"/>.
    /// </summary>
    public static class IServiceProviderExtensions
    {
        /// <summary>
        /// Creates a new instance of the specified type, allowing the DI container to make a best-effort
        /// attempt to satisfy the dependencies and supplementing with passed values.
        /// </summary>
        public static T CreateInstance<T>(this IServiceProvider services, params object[] parameters)
            where T : class
        {
            // Parameters are matched to constructor arguments by type; any argument not supplied
            // is taken from the container, and construction throws if it cannot be satisfied.
            return ActivatorUtilities.CreateInstance<T>(services, parameters);
        }
    }
}
