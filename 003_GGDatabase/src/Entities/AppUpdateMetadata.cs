/*
 * Keeps update metadata as string key/value rows in app_update_metadata, with one row per key and
 * the timestamps inherited from BaseEntity.
 */
using GG.Database.Entities.BaseEntity;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities;

/// <summary>
/// This entity handles the update metadata.
/// </summary>
[Table("app_update_metadata")]
public record AppUpdateMetadata : BaseEntity.BaseEntity
{
	[Key]
	[Column("key")]
	public required string Key { get; set; }

	[Column("value")]
	public required string Value { get; set; }
}
