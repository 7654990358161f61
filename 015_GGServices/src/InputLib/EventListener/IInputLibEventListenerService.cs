/*
 * Declares listener callbacks for command-binding ids, keyboard-shortcut ids, an idle-timer reset,
 * and triggers given by a type byte and a 16-bit code.
 */
using GG.Interop.Services.InputLib;
using GG.Logging;
using GG.Services.KeyboardShortcuts;
using GG.Services.Shutdown;
using GG.Services.SubApps;
using Mapster;
using System.Collections.Concurrent;

namespace GG.Services.InputLib.EventListener;

public interface IInputLibEventListenerService
{
    void OnSSECommandBinding(int commandId);

    void OnKeyboardShortcut(int shortcutId);

    void OnPrismSyncResetIdleTimer();

    void OnPrismSyncTrigger(byte triggerType, ushort code);
}
