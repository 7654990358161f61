/*
 * Declares the timestamp and Id contracts for the entities, plus two abstract bases that map them
 * to the created_at, updated_at and id columns. BaseEntity carries only the timestamps.
 * IdentifiableBaseEntity declares the same timestamp columns again instead of deriving from
 * BaseEntity, adds the key, and also implements the IBaseEntity interface from the Models
 * namespace.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuaraTix.Database.Entities.BaseEntity
{
    public interface IBaseEntity
    {
        DateTime CreatedAt { get; set; }

        DateTime UpdatedAt { get; set; }
    }

    public interface IIdentifiableEntity<T>
    {
        T Id { get; set; }
    }

    public abstract class BaseEntity : IBaseEntity
    {
        [Column("created_at")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
        public DateTime CreatedAt { get; set; }

        [Column("updated_at")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
        public DateTime UpdatedAt { get; set; }
    }

    public abstract class IdentifiableBaseEntity<T> : IIdentifiableEntity<T>, IBaseEntity, Models.Entities.BaseEntity.IBaseEntity
    {
        /// <summary>
        /// The key type comes from the subclass: Application and Config use Guid.
        /// </summary>
        [Key]
        [Column("id")]
        public T Id { get; set; }

        [Column("created_at")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
        public DateTime CreatedAt { get; set; }

        [Column("updated_at")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
        public DateTime UpdatedAt { get; set; }
    }
}
