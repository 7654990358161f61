/*
 * Stores one string value per pair of app and key in app_keystore, and the composite primary key
 * lets each app hold a key only once.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities;

[Table("app_keystore")]
[PrimaryKey(nameof(App), nameof(Key))]
public record AppKeyStore : GG.Database.Entities.BaseEntity.BaseEntity
{
	[Column("app")]
	public required string App { get; set; }

	[Column("key")]
	public required string Key { get; set; }

	[Column("value")]
	public required string Value { get; set; }
}
