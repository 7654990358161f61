/*
 * Reports triggered shortcuts through ShortcutTriggered, with Register and Unregister as paired
 * calls.
 */
using System;
using QuaraTix.Models.Events.Action;

namespace QuaraTix.Services.KeyboardShortcuts;

public interface IKeyboardShortcutEventsService
{
    void Register();
    void Unregister();
    event EventHandler<ActionEventArgs> ShortcutTriggered;
}
