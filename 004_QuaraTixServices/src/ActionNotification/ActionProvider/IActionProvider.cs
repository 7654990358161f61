/*
 * Declares a source that returns its actions as a mutable list of IActionBase.
 */
using QuaraTix.Models.SubAppActions.Action;
using System.Collections.Generic;

namespace QuaraTix.Services.ActionNotification.ActionProvider;

public interface IActionProvider
{
    List<IActionBase> GetActions();
}
