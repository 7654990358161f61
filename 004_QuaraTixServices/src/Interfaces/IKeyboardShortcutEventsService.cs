using QuaraTix.Models.Events.Action;
using System;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Raises ShortcutTriggered between Register and Unregister.
    /// </summary>
    public interface IKeyboardShortcutEventsService
    {
        /// <summary>
        /// Register this instance and subscribe to the events of interest.
        /// </summary>
        void Register();

        /// <summary>
        /// Unregisters this this instance.
        /// </summary>
        void Unregister();

        /// <summary>
        /// Occurs when shortcut is triggered.
        /// </summary>
        event EventHandler<ActionEventArgs> ShortcutTriggered;
    }
}
