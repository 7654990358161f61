/*
 * Holds one saved configuration as a record that Newtonsoft.Json serializes. The copy constructor
 * duplicates the dynamic Data and DefaultData payloads by a JSON round trip, so a copy never
 * shares those objects with its source. IsSelected, GameIds and DefaultDataLastUpdate are marked
 * JsonIgnore and are left out of JSON output.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Newtonsoft.Json;

namespace QuaraTix.Models.Configs
{
    public record Config
    {
        private string _name;
        public Guid Id { get; set; }
        public string Name {
            get => _name;
            // Trims whitespace on every assignment, so "  a " is stored as "a"; null stays null
            // because of the null-conditional call.
            set => _name = value?.Trim();
        }
        /// <summary>
        /// Seven fractional-second digits match DateTime's tick precision.
        /// </summary>
        [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
        public DateTime CreatedAt { get; set; }

        [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }
        public VirtualAudioDevice VirtualAudioDevice { get; set; }
        public dynamic? Data { get; set; }
        public int SchemaVersion { get; set; }

        [JsonIgnore]
        public bool IsSelected { get; set; }
        public bool IsPreset { get; set; }
        public dynamic? DefaultData { get; set; }
        public string? Image { get; set; }
        [JsonIgnore]
        [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
        public DateTime DefaultDataLastUpdate { get; set; }

        public bool IsFavorite { get; set; }
        public int FavoritePosition { get; set; } = -1;

        [JsonIgnore]
        public string? GameIds { get; set; } = string.Empty;
        public string? ReleaseVersion { get; set; }

        /// <summary>
        /// Because it has the record's copy-constructor signature, `with` expressions use this
        /// constructor too and also get deep-copied payloads. A null argument throws
        /// ArgumentNullException.
        /// </summary>
        public Config(Config other)
        {
            ArgumentNullException.ThrowIfNull(other);
            Id = other.Id;
            Name = other.Name;
            CreatedAt = other.CreatedAt;
            UpdatedAt = other.UpdatedAt;
            VirtualAudioDevice = other.VirtualAudioDevice;
            // Serializing and then deserializing without a target type returns fresh Json.NET
            // token objects rather than the source's runtime type.
            Data = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(other.Data));
            SchemaVersion = other.SchemaVersion;
            IsSelected = other.IsSelected;
            IsPreset = other.IsPreset;
            Image = other.Image;
            DefaultData = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(other.DefaultData));
            DefaultDataLastUpdate = other.DefaultDataLastUpdate;
            IsFavorite = other.IsFavorite;
            FavoritePosition = other.FavoritePosition;
            GameIds = other.GameIds;
            ReleaseVersion = other.ReleaseVersion;
        }

        /// <summary>
        /// Sets the same defaults as the initializers, FavoritePosition -1 and GameIds empty.
        /// </summary>
        public Config()
        {
            FavoritePosition = -1;
            GameIds = string.Empty;
        }
    }
}
