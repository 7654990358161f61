/*
 * Maps a configs row, which is a named configuration for one virtual audio device. Each row holds
 * the current data text, a schema version, a preset flag, and default data with the time it was
 * last updated. IsSelected points at this config's SelectedConfig row, if there is one, and
 * Applications lists the linked applications. Equals requires the exact same runtime type and then
 * compares every mapped value and both navigations, but leaves out the base timestamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using QuaraTix.Database.Entities.BaseEntity;
using QuaraTix.Models.Configs;

namespace QuaraTix.Database.Entities
{
    [Table("configs")]
    public class Config : IdentifiableBaseEntity<Guid>
    {
        [Column("name")]
        [StringLength(40, ErrorMessage = "The {0} value cannot exceed {1} characters. ")]
        public string Name { get; set; }

        [Column("vad")]
        public VirtualAudioDevice VirtualAudioDevice { get; set; }

        [Column("data")]
        public string Data { get; set; }

        [Column("schema_version")]
        public int SchemaVersion { get; set; }

        public virtual SelectedConfig? IsSelected { get; set; }

        public virtual ICollection<Application> Applications { get; set; }

        [Column("is_preset")]
        public bool IsPreset { get; set; }

        [Column("default_data")]
        public string DefaultData { get; set; }

        [Column("default_data_last_update")]
        public DateTime DefaultDataLastUpdate { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is needed, so an instance of a derived type never equals a plain
            // Config.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return IsEqual((Config)obj);
        }

        private bool IsEqual(Config config)
        {
            var applicationsAreEqual = false;

            // The Applications collections match when they are the same reference, when both are
            // null, or when both are non-null and empty. Two separate lists that hold the same
            // applications do not match.
            if (EqualityComparer<IEnumerable<Application>>.Default.Equals(Applications, config.Applications) ||
                (Applications != null && config.Applications != null && Applications.Count == 0 &&
                 config.Applications.Count == 0))
            {
                applicationsAreEqual = true;
            }

            // IsSelected is compared by reference, so two configs that each load their own
            // SelectedConfig instance are unequal even when those rows hold the same values.
            return Id.Equals(config.Id)
                   && Name == config.Name
                   && VirtualAudioDevice == config.VirtualAudioDevice
                   && Data == config.Data
                   && SchemaVersion == config.SchemaVersion
                   && ReferenceEquals(IsSelected, config.IsSelected)
                   && IsPreset == config.IsPreset
                   && DefaultData == config.DefaultData
                   && DefaultDataLastUpdate == config.DefaultDataLastUpdate
                   && applicationsAreEqual;
        }

        public override int GetHashCode()
        {
            var hashCode = 1530687736;
            hashCode = (hashCode * -1521134295) + Id.GetHashCode();
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = (hashCode * -1521134295) + EqualityComparer<IEnumerable<Application>>.Default.GetHashCode(Applications);
            hashCode = (hashCode * -1521134295) + VirtualAudioDevice.GetHashCode();
            // Data and DefaultData must be non-null here, because calling GetHashCode on a null
            // string throws.
            hashCode = (hashCode * -1521134295) + Data.GetHashCode(StringComparison.InvariantCulture);
            hashCode = (hashCode * -1521134295) + SchemaVersion.GetHashCode();
            hashCode = (hashCode * -1521134295) + IsPreset.GetHashCode();
            hashCode = (hashCode * -1521134295) + DefaultData.GetHashCode(StringComparison.InvariantCulture);
            hashCode = (hashCode * -1521134295) + DefaultDataLastUpdate.GetHashCode();

            // When there is no selection, this step is skipped and the hash stays as it is.
            if (IsSelected != null)
            {
                hashCode = (hashCode * -1521134295) + IsSelected.GetHashCode();
            }

            return hashCode;
        }
    }
}
