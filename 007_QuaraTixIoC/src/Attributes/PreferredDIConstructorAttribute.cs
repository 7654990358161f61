using System;
using Microsoft.Extensions.DependencyInjection;

namespace QuaraTix.IoC.Attributes
{
    /// <summary>
    /// Marks a constructor as the 'preferred' being used when there are multiple qualifying public constructors when resolving services. Used
    /// <see cref="Microsoft.Extensions.DependencyInjection"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class PreferredDIConstructorAttribute : ActivatorUtilitiesConstructorAttribute
    {
    }
}
