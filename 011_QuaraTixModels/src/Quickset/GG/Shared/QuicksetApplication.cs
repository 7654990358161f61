/*
 * Names an application by its unique_identifier and image_path JSON keys as an immutable
 * positional record.
 */
namespace QuaraTix.Models.Quickset.GG.Shared;

using Newtonsoft.Json;

public record QuicksetApplication( string Id, string ImagePath )
{
    [JsonProperty( "unique_identifier" )]
    public string Id
    {
        get;
        init;
    } = Id;

    [JsonProperty( "image_path" )]
    public string ImagePath
    {
        get;
        init;
    } = ImagePath;
}
