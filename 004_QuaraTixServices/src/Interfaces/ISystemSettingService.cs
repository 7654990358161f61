/*
 * Contract for opening the system settings page chosen by a SystemSettingId.
 */
using QuaraTix.Models.SystemSettings;

namespace QuaraTix.Services.Interfaces
{
    public interface ISystemSettingService
    {
        void Show(SystemSettingId id);
    }
}
