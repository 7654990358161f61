/*
 * Maps one row of the applications table to an entity keyed by a Guid, with a name, executable
 * path, directory and unique identifier stored as nullable text columns. Id, CreatedAt and
 * UpdatedAt come from IdentifiableBaseEntity. Equals and GetHashCode both use the same five
 * values, Id plus the four strings, so equal instances also get equal hash codes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using QuaraTix.Database.Entities.BaseEntity;

namespace QuaraTix.Database.Entities
{
    /// <summary>
    /// Row in the applications table. The configs table has no key to it, so the Configs
    /// navigation is not mapped.
    /// </summary>
    [Table("applications")]
    public class Application : IdentifiableBaseEntity<Guid>
    {
        [Column("name")]
        public string? Name { get; set; }

        [Column("executable_path")]
        public string? ExectuablePath { get; set; }

        [Column("directory")]
        public string? Directory { get; set; }

        [Column("unique_identifier")]
        public string? UniqueIdentifier { get; set; }

        [NotMapped]
        public virtual ICollection<Models.Entities.Config>? Configs { get; init; }

        /// <summary>
        /// Any Application can match, including a derived type, but the Configs navigation and the
        /// timestamps are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Application application
                && Id.Equals(application.Id)
                && Name == application.Name
                && ExectuablePath == application.ExectuablePath
                && Directory == application.Directory
                && UniqueIdentifier == application.UniqueIdentifier;
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running value and adds the next field's hash. A null string
            // adds 0 through EqualityComparer, so it only shifts the running value.
            var hashCode = -1919740922;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(ExectuablePath);
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(Directory);
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(UniqueIdentifier);
            return hashCode;
        }
    }
}
