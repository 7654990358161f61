/*
 * Tells where an action came from: shortcut, hardware, web or undefined.
 */
namespace QuaraTix.Models.SubAppActions {
    public enum ActionSource {
        KeyboardShortcut,
        Hardware,
        Undefined,
        Web,
    }
}
