/*
 * Lists the four render roles; ChatCapture and None are left out.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Constants;

public static class VadsRole
{
    public static readonly DeviceRole[] RenderRoles =
    {
        DeviceRole.Game, DeviceRole.ChatRender, DeviceRole.Media, DeviceRole.Aux
    };
}
