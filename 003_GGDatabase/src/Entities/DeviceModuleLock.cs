/*
 * Records for each module id whether that module is locked, with one row per module in
 * device_module_locks and inherited timestamps.
 */
using GG.Database.Entities.BaseEntity;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities;

[Table("device_module_locks")]
public record DeviceModuleLock : BaseEntity.BaseEntity
{
	[Key]
	[Column("module_id")]
	public required string ModuleID { get; set; }

	[Column("locked")]
	public bool Locked { get; set; }
}
