using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.SubAppActions.ActionInfo;

/// <summary>
///     The parameter specifying which stream master volume
/// </summary>
public record StreamMasterVolume(StreamRedirectionId Id) : IActionInfo;
