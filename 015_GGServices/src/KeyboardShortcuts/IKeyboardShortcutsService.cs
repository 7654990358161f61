/*
 * Declares keyboard shortcut access: list all, fetch one by integer id, and Assign, which takes a
 * shortcut payload and returns a KeyboardShortcut.
 */
using GG.Logging;
using GG.Models.InputLib;
using GG.Services.InputLib;
using GG.Services.InputLib.Deployment;
using GG.Services.SubApps;
using System.Collections.Generic;

namespace GG.Services.KeyboardShortcuts;

public interface IKeyboardShortcutsService
{
    IList<KeyboardShortcut> GetAll();

    KeyboardShortcut GetById(int id);

    KeyboardShortcut Assign(KeyboardShortcut payload);
}
