/*
 * Carries a named action, its action type and the one mode it supports, all settable after
 * construction.
 */
using QuaraTix.Models.Modes;

namespace QuaraTix.Models.SubAppActions.ActionInfo {
    public class GenericAction : IActionInfo {
        public GenericAction(string name, ActionType type, ModeId mode) {
            Name = name;
            Type = type;
            SupportedMode = mode;
        }
        public string Name { get; set; }
        public ActionType Type { get; set; }
        public ModeId SupportedMode { get; set; }
    }
}
