using QuaraTix.Models.Features;

namespace QuaraTix.Models.SubAppActions.ActionInfo;

/// <summary>
///     The parameter specifying which feature to control and which device to use the control
/// </summary>
public record DeviceOut(Feature Feature) : IActionInfo;
