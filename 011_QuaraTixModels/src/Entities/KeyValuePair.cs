/*
 * Entity for the key_value table, with a string Key as primary key, a string Value, and inherited
 * timestamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using QuaraTix.Models.Entities.BaseEntity;

namespace QuaraTix.Models.Entities;

[Table("key_value")]
public record KeyValuePair : BaseEntity.BaseEntity
{
    [Key]
    [Column("key")]
    public string? Key { get; set; }

    [Column("value")]
    public string? Value { get; set; }
}
