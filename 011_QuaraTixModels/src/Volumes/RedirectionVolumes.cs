/*
 * Groups volume settings for redirection: one entry per stream redirection id plus a single
 * classic setting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using System.Collections.Generic;

namespace QuaraTix.Models.Volumes;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record RedirectionVolumes
{
    /// <summary>
    /// This property is get-only, so Newtonsoft fills the dictionary created in the constructor
    /// instead of replacing it.
    /// </summary>
    public Dictionary<StreamRedirectionId, VolumeSettings> Stream { get; }
    public VolumeSettings Classic { get; set; }

    public RedirectionVolumes()
    {
        Stream = new Dictionary<StreamRedirectionId, VolumeSettings>();
        Classic = new VolumeSettings();
    }
}
