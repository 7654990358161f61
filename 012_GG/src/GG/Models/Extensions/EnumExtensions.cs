/*
 * Maps an enum value to the text in its StringValue attribute, and falls back to the value's own
 * name when there is none.
 */
using System.Reflection;

using GG.Models.Attributes;

namespace GG.Models.Extensions;

public static class EnumExtensions
{
    public static string StringValue<T>(this T value) where T : Enum
    {
        string stringValue = value.ToString();

        // Each named enum member is a public static field, so the field lookup succeeds only for a
        // single named value.
        FieldInfo? field = typeof(T).GetField(stringValue, BindingFlags.Static | BindingFlags.Public);

        // A combined or undefined value such as "A, B" or "3" matches no field, so the ToString
        // text is returned unchanged.
        stringValue = field?.GetCustomAttribute<StringValueAttribute>()?.Value
                      ?? stringValue;

        return stringValue;
    }
}
