/*
 * Reads a ushort from a JSON number, a decimal string or a 0x-prefixed hex string, and always
 * writes it back as a plain number.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GG.Services.Utilities.JsonConverters;

public sealed class UShortFlexibleConverter : JsonConverter<ushort>
{
    public override ushort Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
        {
            // Normal numeric path
            return reader.GetUInt16();   // will throw if out of range
        }

        if (reader.TokenType == JsonTokenType.String)
        {
            var s = reader.GetString();
            // GetString is never null for a string token, so this rejects "" and whitespace-only
            // text such as "  ".
            if (string.IsNullOrWhiteSpace(s))
                throw new JsonException("Expected non-empty string value for ushort.");

            // Surrounding whitespace is dropped, so " 42 " reads as 42.
            s = s.Trim();

            // Hex form: "0x1234"
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                // The prefix test ignores case, and HexNumber accepts digits in either case, so
                // "0X1f" gives 31. A bare "0x" leaves nothing to parse and fails.
                if (ushort.TryParse(s[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var fromHex))
                    return fromHex;
            }
            else
            {
                // Normal decimal string: "1234"
                if (ushort.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var fromInt))
                    return fromInt;
            }

            // Out-of-range or malformed text ends here, for example "70000", "-1" or "0xFFFFF".
            throw new JsonException($"Unable to parse ushort value from '{s}'.");
        }

        // Any other token, such as true, an object or an array, is rejected.
        throw new JsonException($"Unsupported token '{reader.TokenType}' for ushort value.");
    }

    public override void Write(Utf8JsonWriter writer, ushort value, JsonSerializerOptions options)
    {
        // Always write out as proper numbers.
        writer.WriteNumberValue(value);
    }
}
