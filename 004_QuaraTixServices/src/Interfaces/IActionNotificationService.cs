/*
 * Declares lookup of a single action by its name and retrieval of the full SubAppActions set.
 */
using QuaraTix.Models.SubAppActions;
using QuaraTix.Models.SubAppActions.Action;

namespace QuaraTix.Services.Interfaces
{
    public interface IActionNotificationService
    {
        IActionBase GetAction(string actionName);

        SubAppActions GetSubAppActions();
    }
}
