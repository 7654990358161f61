/*
 * Declares a Register and Unregister pair with no arguments or results.
 */
namespace QuaraTix.Services.EventActionHandlers;

public interface IEventActionHandlerService
{
    void Register();
    void Unregister();
}
