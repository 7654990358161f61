/*
 * Reads enum values like StringEnumConverter, but returns a fallback value instead of failing when
 * the JSON value cannot be parsed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace QuaraTix.Models.EnumHelpers;

public class ValueNotFoundStringEnumConverter : StringEnumConverter
{
    private const string Unknown = "Unknown";

    public ValueNotFoundStringEnumConverter()
    {
    }

    public ValueNotFoundStringEnumConverter(Type namingStrategyType)
        : base(namingStrategyType)
    {
    }

    public override object? ReadJson(JsonReader reader, Type? objectType, object? existingValue, JsonSerializer serializer)
    {
        ArgumentNullException.ThrowIfNull(objectType, nameof(objectType));
        ArgumentNullException.ThrowIfNull(reader, nameof(reader));

        // Any exception from the base reader is caught. Non-nullable enums get the member named
        // Unknown, matched case-insensitively, or otherwise the first declared name. Nullable
        // enums get null. For an enum {Low, High} read from "Medium", no Unknown exists, so Low is
        // returned.
        try
        {
            return base.ReadJson(reader, objectType, existingValue, serializer);
        }
        catch
        {
            bool isNullable = IsNullableType(objectType);
            Type t = isNullable ? Nullable.GetUnderlyingType(objectType)! : objectType;

            if (!isNullable)
            {
                string[] names = Enum.GetNames(t);
                string name = names.FirstOrDefault(
                        n => string.Equals(n, Unknown, StringComparison.InvariantCultureIgnoreCase)
                    ) ?? names[0];

                return Enum.Parse(t, name);
            }

            return null;
        }
    }

    private static bool IsNullableType(Type t)
    {
        return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
    }
}
