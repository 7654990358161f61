/*
 * Persists the render link-all toggle.
 */
namespace QuaraTix.Services.LinkAll.SettingRepository;

public interface ILinkAllSettingRepository
{
    bool IsRenderLinkAllEnabled { get; set; }
}
