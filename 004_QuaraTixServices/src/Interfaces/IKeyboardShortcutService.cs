/*
 * Declares listing and assigning keyboard shortcuts, linking render device change shortcuts from a
 * source role, and assigning render shortcuts by type and trigger data, the last two
 * asynchronously.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.KeyboardShortcuts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuaraTix.Services.Interfaces
{
    public interface IKeyboardShortcutService
    {
        IEnumerable<KeyboardShortcut> GetShortcuts();
        void AssignShortcut(KeyboardShortcut shortcut);
        Task<IEnumerable<KeyboardShortcut>> LinkRenderDeviceChangeShortcutsAsync(DeviceRole sourceRole);
        Task<IEnumerable<KeyboardShortcut>> AssignRenderShortcutsAsync(Type type, string triggerData);
    }
}
