/*
 * Converter for string properties: a string token reads as its text, and any other token, such as
 * null or a number, reads as null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GG.Models.Serializers;

public class NullToEmptyStringSerializer : JsonConverter<string>
{
    /// <summary>
    /// With HandleNull true, null tokens and null values are passed to this converter rather than
    /// handled by the serializer.
    /// </summary>
    public override bool HandleNull => true;
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.TokenType == JsonTokenType.String ? reader.GetString() : null;
    }

    public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
    {
        // A null property is written as "" rather than a JSON null.
        writer.WriteStringValue(value ?? string.Empty);
    }
}
