namespace QuaraTix.Models.SubAppActions.ActionInfo;

/// <summary>
///     Represents information about a chat mix balance action.
/// </summary>
public record ChatMixBalance() : IActionInfo;
