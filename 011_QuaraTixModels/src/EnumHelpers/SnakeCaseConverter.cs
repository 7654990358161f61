/*
 * Inserts an underscore before each uppercase letter except the first and keeps the letter case,
 * so "GameIds" becomes "Game_Ids".
 */
using System.Text.RegularExpressions;

namespace QuaraTix.Models.EnumHelpers;

public static class SnakeCaseConverter
{
    public static string Convert(string value)
    {
        return Regex.Replace(value, "(?<!^)([A-Z])", "_$1", RegexOptions.None, TimeSpan.FromSeconds(1));
    }
}
