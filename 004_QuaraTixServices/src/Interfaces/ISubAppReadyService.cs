/*
 * Declares a paired Register and Unregister call, both taking no arguments and returning nothing.
 */
namespace QuaraTix.Services.Interfaces
{
    public interface ISubAppReadyService
    {
		void Register();

		void Unregister();
	}
}
