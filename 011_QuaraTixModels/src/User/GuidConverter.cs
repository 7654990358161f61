/*
 * Converts JSON to Guid values, yielding Guid.Empty instead of throwing when the token cannot be
 * read as a Guid, and writes values back through the serializer.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.User {
    public class GuidConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            // IsAssignableFrom accepts Guid itself and any type a Guid can be assigned to, such as
            // object.
            return objectType != null && objectType.IsAssignableFrom(typeof(Guid));
        }
        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer? serializer) {
            // No serializer was found
            if (serializer == null) {
                return null;
            }
            try {
                return serializer.Deserialize<Guid>(reader);
            } catch {
                return Guid.Empty;
            }
        }
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer? serializer) {
            serializer?.Serialize(writer, value);
        }
    }
}
