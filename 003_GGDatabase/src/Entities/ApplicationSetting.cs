/*
 * Keeps application settings as string key/value rows in application_settings, with one row per
 * key and the timestamps inherited from BaseEntity.
 */
using GG.Database.Entities.BaseEntity;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities;

/// <summary>
/// This entity handles the application settings.
/// </summary>
[Table("application_settings")]
public record ApplicationSetting : BaseEntity.BaseEntity
{
	[Key]
	[Column("key")]
	public required string Key { get; set; }

	[Column("value")]
	public required string Value { get; set; }
}
