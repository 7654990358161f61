/*
 * Generic base record that adds an Id primary key of type T to the same created_at and updated_at
 * columns as BaseEntity. It declares them itself instead of deriving from BaseEntity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuaraTix.Models.Entities.BaseEntity;

public abstract record IdentifiableBaseEntity<T> : IIdentifiableEntity<T>, IBaseEntity
{
    [Key]
    [Column("id")]
    public T? Id { get; set; }

    [Column("created_at")]
    [DataType(DataType.DateTime)]
    [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
    public DateTime CreatedAt { get; set; }

    [Column("updated_at")]
    [DataType(DataType.DateTime)]
    [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
    public DateTime UpdatedAt { get; set; }
}
