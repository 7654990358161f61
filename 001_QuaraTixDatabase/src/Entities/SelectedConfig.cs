/*
 * Records in the selected_config table which config is selected, together with its virtual audio
 * device.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using QuaraTix.Models.Configs;

namespace QuaraTix.Database.Entities
{

    [Table("selected_config")]
    public class SelectedConfig
    {
        [Column("vad")]
        public VirtualAudioDevice VirtualAudioDevice { get; set; }

        /// <summary>
        /// ConfigId is both the primary key and the foreign key to Config, so each config has at
        /// most one selection row.
        /// </summary>
        [Key]
        [ForeignKey("Config")]
        [Column("config_id")]
        public Guid ConfigId { get; set; }

        [Required]
        public virtual Config Config { get; set; }

        /// <summary>
        /// Only the device and the key are compared; the Config navigation is left out.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SelectedConfig selectedConfig
                   && VirtualAudioDevice == selectedConfig.VirtualAudioDevice
                   && ConfigId.Equals(selectedConfig.ConfigId);
        }

        public override int GetHashCode()
        {
            // Unlike the other entities, this one uses the same constant as both the seed and the
            // multiplier.
            var hashCode = -781862913;
            hashCode = hashCode * -781862913 + VirtualAudioDevice.GetHashCode();
            hashCode = hashCode * -781862913 + ConfigId.GetHashCode();
            return hashCode;
        }
    }
}
