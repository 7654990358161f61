/*
 * Models one engine device for Newtonsoft.Json serialization, covering its identity strings, the
 * physical devices behind it, its supported sub-app features and an image URL. The collections
 * start as empty lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.AudioDeviceMetadata;

public record EngineDevice
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ProductId { get; set; }
    public string FullName { get; set; }
    public IEnumerable<PhysicalDevice> PhysicalDevices { get; set; } = new List<PhysicalDevice>();

    /// <summary>
    /// Camel-case naming covers only this property and ImageUrl; the other properties keep the
    /// serializer's configured naming.
    /// </summary>
    [JsonProperty(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public IEnumerable<SupportedFeatures> SupportedSubAppFeatures { get; set; } = new List<SupportedFeatures>();

    [JsonProperty(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public string ImageUrl { get; set; }
}
