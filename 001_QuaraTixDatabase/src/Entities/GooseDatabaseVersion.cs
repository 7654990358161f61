/*
 * Maps rows of the goose_db_version table, each holding a schema version number, whether it is
 * applied, and an optional timestamp.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuaraTix.Database.Entities
{
    [Table("goose_db_version")]
    public record GooseDatabaseVersion
    {
        public int? Id { get; set; }

        [Column("version_id")]
        public long VersionId { get; set; }

        [Column("is_applied")]
        public bool IsApplied { get; set; }

        [Column("tstamp")]
        public DateTime? Timestamp { get; set; }               
    }
}
