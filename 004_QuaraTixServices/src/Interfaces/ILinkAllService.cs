/*
 * Declares a read-write flag for render link-all and an asynchronous link from a source DeviceRole
 * that returns LinkAllData.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.LinkAll;
using System.Threading.Tasks;

namespace QuaraTix.Services.Interfaces
{
    public interface ILinkAllService
    {
        bool IsRenderLinkAllEnabled { get; set; }

        Task<LinkAllData> Link(DeviceRole sourceRole);
    }
}
