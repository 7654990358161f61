/*
 * Maps a locale's ISO code and language name to the locales table, with an int key from
 * IdentifiableBaseEntity<int>.
 */
using GG.Database.Entities.BaseEntity;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities;

[Table("locales")]
public record Locale : IdentifiableBaseEntity<int>
{
	[Column("iso")]
	public required string Iso { get; set; }

	[Column("language")]
	public required string Language { get; set; }
}
