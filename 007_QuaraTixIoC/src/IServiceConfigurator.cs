namespace QuaraTix.IoC;

/// <summary>
/// Provides a interface for configuring services in the service collection.
/// </summary>
/// <typeparam name="TService">Type of service to configure.</typeparam>
public interface IServiceConfigurator<TService> where TService : class
{
	/// <summary>
	/// Registers a service to be used.
	/// </summary>
	/// <typeparam name="TImplementation">An implementation of the service to use.</typeparam>
	void Use<TImplementation>() where TImplementation : TService;
}
