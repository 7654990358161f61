/*
 * Base record that gives entities a key of type T plus creation and update timestamps, mapped to
 * snake_case columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities.BaseEntity;

public abstract record IdentifiableBaseEntity<T> : IIdentifiableEntity<T>, IBaseEntity
{
    /// <summary>
    /// The key is marked database-generated, yet required still forces callers to set Id in every
    /// initializer.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Column("id")]
    public required T Id { get; set; }

    [Column("created_at")]
    [DataType(DataType.DateTime)]
    public DateTimeOffset CreatedAt { get; set; }

    [Column("updated_at")]
    [DataType(DataType.DateTime)]
    public DateTimeOffset UpdatedAt { get; set; }
}
