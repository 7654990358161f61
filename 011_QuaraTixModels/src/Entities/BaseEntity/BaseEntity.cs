/*
 * Abstract base record that gives entities created_at and updated_at timestamp columns. Nothing in
 * this record sets them, so the values are whatever callers assign.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuaraTix.Models.Entities.BaseEntity;

public abstract record BaseEntity : IBaseEntity
{
    /// <summary>
    /// The display format is the round-trip ISO-8601 layout with seven fractional-second digits.
    /// </summary>
    [Column("created_at")]
    [DataType(DataType.DateTime)]
    [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
    public DateTime CreatedAt { get; set; }

    [Column("updated_at")]
    [DataType(DataType.DateTime)]
    [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
    public DateTime UpdatedAt { get; set; }
}
