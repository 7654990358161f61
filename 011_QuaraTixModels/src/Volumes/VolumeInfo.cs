/*
 * Holds the master redirection volumes plus redirection volumes for each device role, and the
 * constructor creates both, so neither is null after default construction.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuaraTix.Models.AudioSettings;
using System.Collections.Generic;

namespace QuaraTix.Models.Volumes;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record VolumeInfo
{
    public RedirectionVolumes Masters { get; set; }
    public Dictionary<DeviceRole, RedirectionVolumes> Devices { get; }

    public VolumeInfo()
    {
        Masters = new RedirectionVolumes();
        Devices = new Dictionary<DeviceRole, RedirectionVolumes>();
    }
}
