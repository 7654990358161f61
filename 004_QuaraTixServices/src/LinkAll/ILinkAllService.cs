/*
 * Holds the render link-all toggle and links devices from a source role; the Task result may be
 * null.
 */
using System.Threading.Tasks;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.LinkAll;

namespace QuaraTix.Services.LinkAll;

public interface ILinkAllService
{
    bool IsRenderLinkAllEnabled { get; set; }
    Task<LinkAllData?> Link(DeviceRole sourceRole);
}
