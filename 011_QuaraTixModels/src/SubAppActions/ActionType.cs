namespace QuaraTix.Models.SubAppActions {
    /// <summary>
    /// Decides how GetValue's result should be read.
    /// </summary>
    public enum ActionType {
        /// A boolean value that can be toggled on or off.
        Toggle,
        /// A range that has a finite number of steps.
        FiniteRange,
        /// A value when triggered returns a new value from a range. (e.g a dial)
        Trigger,
    }
}
