/*
 * Copies all four members of the model record into the entity type of the same name; the alias
 * keeps both KeyValuePair types apart.
 */
using Entities = QuaraTix.Models.Entities;

namespace QuaraTix.Models.KeysValues;

public static class KeyValuePairExtensions
{
    public static Entities.KeyValuePair ToEntity(this KeyValuePair kvp)
    {
        return new Entities.KeyValuePair
        {
            Key = kvp.Key,
            Value = kvp.Value,
            CreatedAt = kvp.CreatedAt,
            UpdatedAt = kvp.UpdatedAt
        };
    }
}
