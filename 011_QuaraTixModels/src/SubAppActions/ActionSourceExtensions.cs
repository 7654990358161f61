/*
 * Maps each ActionSource value to a display string with a switch expression; any value not listed
 * throws ArgumentOutOfRangeException rather than returning text.
 */
using System;

namespace QuaraTix.Models.SubAppActions
{
    public static class ActionSourceExtensions
    {
        public static string ToActionSourceString(this ActionSource source)
        {
            return source switch
            {
                ActionSource.KeyboardShortcut => "Keyboard shortcut",
                ActionSource.Hardware => "Hardware",
                _ => throw new ArgumentOutOfRangeException(nameof(source))
            };
        }
    }
}
