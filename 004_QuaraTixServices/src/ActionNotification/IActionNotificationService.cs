/*
 * Declares lookup of a single action by its name string and retrieval of the whole SubAppActions
 * set.
 */
using QuaraTix.Models.SubAppActions;
using QuaraTix.Models.SubAppActions.Action;

namespace QuaraTix.Services.ActionNotification;

public interface IActionNotificationService
{
    IActionBase GetAction(string actionName);

    SubAppActions GetSubAppActions();
}
