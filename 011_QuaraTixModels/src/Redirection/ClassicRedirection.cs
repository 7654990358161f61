/*
 * Defines the JSON shape of a redirection, with its id, device id and running flag, plus extension
 * methods that map a RedirectionId to a DeviceRole or to a repository id string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Redirection;

/// <summary>
/// ItemRequired Always makes every property mandatory when deserializing. DeviceId overrides this,
/// so it may be an explicit null but must still be present.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy), ItemRequired = Newtonsoft.Json.Required.Always)]
public record ClassicRedirection
{
	public RedirectionId Id { get; set; }

	[JsonProperty(Required = Newtonsoft.Json.Required.AllowNull)]
	public string DeviceId { get; set; }


	public bool IsRunning { get; set; } = false;
}

public static class RedirectionIdExtensions
{
	private static readonly Dictionary<RedirectionId, string> _repositoryIds = new()
	{
		[RedirectionId.Chat] = "ChatRender",
		[RedirectionId.Game] = "Game",
		[RedirectionId.Mic] = "ChatCapture",
		[RedirectionId.Media] = "Media",
		[RedirectionId.Aux] = "Aux"
	};

	public static DeviceRole ToRole(this RedirectionId value)
	{
		return value switch
		{
			RedirectionId.Chat => DeviceRole.ChatRender,
			RedirectionId.Game => DeviceRole.Game,
			RedirectionId.Mic => DeviceRole.ChatCapture,
			RedirectionId.MicPlayer => DeviceRole.None,
			RedirectionId.Media => DeviceRole.Media,
			RedirectionId.Aux => DeviceRole.Aux,
			_ => throw new InvalidOperationException($"Redirection id {value} doesn't match any role")
		};
	}

	public static string ToRepositoryId(this RedirectionId redirectionId)
	{
		// MicPlayer has no dictionary entry, so passing it here throws KeyNotFoundException.
		return _repositoryIds[redirectionId];
	}
}
