/*
 * Maps a key_value entity to its transfer object by copying the key, the value and both
 * timestamps.
 */
using QuaraTix.Models.KeysValues;

namespace QuaraTix.Models.Entities;

public static class KeyValuePairExtensions
{
    /// <summary>
    /// Both types are named KeyValuePair, so the namespace prefixes pick the DTO return type and
    /// the entity parameter.
    /// </summary>
    public static KeysValues.KeyValuePair ToDto(this Entities.KeyValuePair kvp)
    {
        return new KeysValues.KeyValuePair
        {
            Key = kvp.Key,
            Value = kvp.Value,
            CreatedAt = kvp.CreatedAt,
            UpdatedAt = kvp.UpdatedAt
        };
    }
}
