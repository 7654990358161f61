namespace QuaraTix.Models.SubAppActions;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record SubAppActions
{
    /// <summary>
    /// The name of the application providing these actions.
    /// </summary>
    public string? SubAppName { get; set; }

    /// <summary>
    /// Starts empty, so serialising without assigned actions writes an empty array, not null.
    /// </summary>
    public IEnumerable<EngineAction> Actions { get; set; } = new List<EngineAction>();
}
