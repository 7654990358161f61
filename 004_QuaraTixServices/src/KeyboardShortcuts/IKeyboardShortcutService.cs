/*
 * Lists shortcuts and assigns them one at a time. Two asynchronous calls handle render shortcuts:
 * one links the device-change shortcuts from a source role, and the other assigns them by type and
 * trigger data. Both return shortcut collections.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.KeyboardShortcuts;
using Type = QuaraTix.Models.KeyboardShortcuts.Type;

namespace QuaraTix.Services.KeyboardShortcuts;

public interface IKeyboardShortcutService
{
    IEnumerable<KeyboardShortcut> GetShortcuts();
    void AssignShortcut(KeyboardShortcut shortcut);
    Task<IEnumerable<KeyboardShortcut>> LinkRenderDeviceChangeShortcutsAsync(DeviceRole sourceRole);
    Task<IEnumerable<KeyboardShortcut>> AssignRenderShortcutsAsync(Type type, string triggerData);
}
