/*
 * Maps the configuration record two ways: to the Entities.Config type with the same name, which is
 * why that type is fully qualified, and to a SharedConfig. The SharedConfig keeps only the name,
 * the payload, the schema version and the virtual audio device.
 */
using QuaraTix.Models.Entities;
using QuaraTix.Models.SharedConfigs;

namespace QuaraTix.Models.Configs
{
    public static class ConfigExtensions
    {
        /// <summary>
        /// There is no null check, so a null receiver throws NullReferenceException on the first
        /// property read.
        /// </summary>
        public static QuaraTix.Models.Entities.Config ToEntity(this Config configDto)
        {
            // IsSelected becomes a SelectedConfig holding the id and device when true, and null
            // when false. The dynamic payloads become strings through ToString, which for a
            // Json.NET token is its JSON text, and null becomes an empty string. GameIds and
            // DefaultDataLastUpdate, which the record's JSON skips, are still copied.
            var config = new QuaraTix.Models.Entities.Config
            {
                Id = configDto.Id,
                Name = configDto.Name,
                VirtualAudioDevice = configDto.VirtualAudioDevice,
                SchemaVersion = configDto.SchemaVersion,
                IsPreset = configDto.IsPreset,
                IsSelected = configDto.IsSelected ? new SelectedConfig
                {
                    ConfigId = configDto.Id,
                    VirtualAudioDevice = configDto.VirtualAudioDevice
                } : null,
                IsFavorite = configDto.IsFavorite,
                FavoritePosition = configDto.FavoritePosition,
                Image = configDto.Image,
                GameIds = configDto.GameIds,
                Data = configDto.Data == null ? string.Empty : configDto.Data.ToString(),
                DefaultData = configDto.DefaultData == null ? string.Empty : configDto.DefaultData.ToString(),
                DefaultDataLastUpdate = configDto.DefaultDataLastUpdate,
                CreatedAt = configDto.CreatedAt,
                UpdatedAt = configDto.UpdatedAt,
                ReleaseVersion = configDto.ReleaseVersion
            };
            return config;
        }
        
        /// <summary>
        /// Data is passed by reference, not copied, so changes through the shared object affect the
        /// source record.
        /// </summary>
        public static SharedConfig ToShared(this QuaraTix.Models.Configs.Config config)
        {
            return new SharedConfig
            {
                Metadata = new SharedConfigMetadata
                {
                    Name = config.Name,
                },
                Data = new ConfigDataForSharing
                {
                    Data = config.Data,
                    SchemaVersion = config.SchemaVersion,
                    VirtualAudioDevice = config.VirtualAudioDevice
                }
            };
        }
    }
}
