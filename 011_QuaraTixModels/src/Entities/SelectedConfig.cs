/*
 * Entity for selected_config rows. ConfigId is both the primary key and the foreign key to Config,
 * so each config can have at most one row, and that row stores a VirtualAudioDevice in the vad
 * column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Entities.BaseEntity;

namespace QuaraTix.Models.Entities;

[Table("selected_config")]
public record SelectedConfig
{
    [Column("vad")]
    public VirtualAudioDevice VirtualAudioDevice { get; set; }


    [Key]
    [ForeignKey(nameof(Entities.Config))]
    [Column("config_id")]
    public Guid ConfigId { get; set; }

    [Required]
    public virtual Config Config { get; set; }
}
