using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.SubAppActions.ActionInfo
{
    /// <summary>
    /// Represents the intent to change a <see cref="DeviceState.Volume" />
    /// </summary>
    public record StreamVolume(DeviceRole Role, StreamRedirectionId Id) : IActionInfo;
}
