/*
 * Describes a sub-app that GG can run: its name, its executable, and flags for being enabled,
 * Windows support, toggling from settings, auto start and browser view support. GGDbContext seeds
 * the rows with ids 1 to 3.
 */
using GG.Database.Entities.BaseEntity;

using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities;

/// <summary>
/// This entity handles the sub apps.
/// </summary>
[Table("sub_apps")]
public record SubApp : IdentifiableBaseEntity<int>
{
	[Column("name")]
	public required string Name { get; set; }

	[Column("is_enabled")]
	public bool IsEnabled { get; set; }

	[Column("is_windows_supported")]
	public bool IsWindowsSupported { get; set; }

	[Column("executable_name")]
	public required string ExecutableName { get; set; }

	[Column("toggle_via_settings")]
	public bool ToggleViaSettings { get; set; }

	[Column("auto_start")]
	public bool AutoStart { get; set; }

	[Column("is_browserview_supported")]
	public bool IsBrowserViewSupported { get; set; }
}
