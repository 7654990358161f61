/*
 * Maps a row of the configs table to an entity and converts it into the Configs.Config transfer
 * object. ToDto copies the scalar columns and turns the IsSelected navigation into a plain flag.
 * It also parses the Data and DefaultData JSON strings into JObject trees, so callers receive
 * structured JSON rather than raw text.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Entities.BaseEntity;

namespace QuaraTix.Models.Entities;

[Table("configs")]
public record Config : IdentifiableBaseEntity<Guid>
{
    [Column("name")]
    public string? Name { get; set; }
    [Column("vad")]
    public VirtualAudioDevice VirtualAudioDevice { get; set; }
    [Column("data")]
    public string? Data { get; set; }
    [Column("schema_version")]
    public int SchemaVersion { get; set; }
    /// <summary>
    /// This has no Column attribute, unlike the other properties; ToDto reports the config as
    /// selected whenever a SelectedConfig is attached.
    /// </summary>
    public virtual SelectedConfig? IsSelected { get; set; }
    [Column("is_preset")]
    public bool IsPreset { get; set; }
    [Column("default_data")]
    public string? DefaultData { get; set; }
    [Column("default_data_last_update")]
    public DateTime DefaultDataLastUpdate { get; set; }
    [Column("image")]
    public string? Image { get; set; }
    [Column("is_favorite")]
    public bool IsFavorite { get; set; }
    [Column("favorite_position")]
    public int FavoritePosition { get; set; }
    [Column("game_ids")]
    public string? GameIds { get; set; }
    [Column("release_version")]
    public string? ReleaseVersion { get; set; }
}

public static class ConfigExtensions
{
    /// <summary>
    /// Null JSON columns stay null, while text that is not valid JSON makes DeserializeObject
    /// throw. Id, CreatedAt and UpdatedAt come from the inherited base entity.
    /// </summary>
    public static Configs.Config ToDto(this Config config) => new()
    {
        Id = config.Id,
        Name = config.Name,
        VirtualAudioDevice = config.VirtualAudioDevice,
        SchemaVersion = config.SchemaVersion,
        IsPreset = config.IsPreset,
        IsSelected = config.IsSelected is not null,
        IsFavorite = config.IsFavorite,
        FavoritePosition = config.FavoritePosition,
        Image = config.Image,
        GameIds = config.GameIds,
        Data = config.Data is not null ? JsonConvert.DeserializeObject<JObject>(config.Data) : null,
        DefaultData = config.DefaultData is not null
            ? JsonConvert.DeserializeObject<JObject>(config.DefaultData)
            : null,
        DefaultDataLastUpdate = config.DefaultDataLastUpdate,
        CreatedAt = config.CreatedAt,
        UpdatedAt = config.UpdatedAt,
        ReleaseVersion = config.ReleaseVersion
    };
}
