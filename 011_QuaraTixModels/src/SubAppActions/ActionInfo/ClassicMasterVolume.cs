/*
 * Memberless action info, so all instances compare equal by value.
 */
namespace QuaraTix.Models.SubAppActions.ActionInfo;

public record ClassicMasterVolume(
) : IActionInfo;
