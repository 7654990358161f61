/*
 * Turns an ActionType into its lowercase, hyphenated string, so FiniteRange becomes
 * "finite-range"; any value not listed throws ArgumentOutOfRangeException.
 */
using System;

namespace QuaraTix.Models.SubAppActions
{
    public static class ActionTypeExtensions
    {
        public static string ToActionTypeString(this ActionType type)
        {
            return type switch
            {
                ActionType.FiniteRange => "finite-range",
                ActionType.Toggle => "toggle",
                ActionType.Trigger => "trigger",
                _ => throw new ArgumentOutOfRangeException(nameof(type)),
            };
        }
    }
}
