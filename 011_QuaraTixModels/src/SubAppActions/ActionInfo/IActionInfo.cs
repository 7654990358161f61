namespace QuaraTix.Models.SubAppActions.ActionInfo;

/// <summary>
/// Describes which action is meant; IActionBase.IsAction matches an action against it.
/// </summary>
public interface IActionInfo;
