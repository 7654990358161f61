/*
 * Maps a key_value row, which stores a string value under a string primary key, with the created
 * and updated timestamps from BaseEntity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using QuaraTix.Database.Entities.BaseEntity;

namespace QuaraTix.Database.Entities
{
    [Table("key_value")]
    public class KeyValuePair : Entities.BaseEntity.BaseEntity
    {
        [Key]
        [Column("key")]
        public string Key { get; set; }
        [Column("value")]
        public string Value { get; set; }

        /// <summary>
        /// Only Key and Value are compared; the timestamps are ignored, so two rows with the same
        /// pair are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is KeyValuePair keyValuePair
                   && Key == keyValuePair.Key
                   && Value == keyValuePair.Value;
        }

        public override int GetHashCode()
        {
            // Key and then Value are folded into the seed by multiply-and-add, and a null string
            // adds 0.
            var hashCode = -1919740945;
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Key);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Value);
            return hashCode;
        }
    }
}
