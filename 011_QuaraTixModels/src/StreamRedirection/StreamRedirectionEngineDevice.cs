/*
 * Extends a stream redirection with the engine device it targets. Both the id and the name must be
 * present in the JSON, though either may be null.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.StreamRedirection;

public class StreamRedirectionEngineDevice : StreamRedirection
{
    [JsonProperty(Required = Required.AllowNull)]
    public int? EngineDeviceId { get; set; }

    [JsonProperty(Required = Required.AllowNull)]
    public string? EngineDeviceName { get; set; }

    public StreamRedirectionEngineDevice(StreamRedirection streamRedirection) : base(streamRedirection)
    {

    }
    
    public StreamRedirectionEngineDevice() : base()
    {
        
    }
}
