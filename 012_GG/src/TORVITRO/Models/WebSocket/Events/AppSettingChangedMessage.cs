/*
 * Builds the WebSocketEvent announcing that one app setting changed, wrapping the key and value in
 * a nested record that serializes them as "key" and "value".
 */
namespace GG.Models.WebSocket.Events;
using System.Runtime;
using System.Text.Json.Serialization;

public static class AppSettingChangedMessage
{
	public static readonly string s_appSettingChanged = "EVENT_APP_SETTING_CHANGED";

	public static WebSocketEvent Build(string key, object value)
	{
		return new WebSocketEvent
		{
			Event = s_appSettingChanged,
			Data = new AppSettingChangedData
			{
				Key = key,
				Value = value,
			},
		};
	}

	internal sealed record AppSettingChangedData
	{
		[JsonPropertyName("key")]
		public required string Key { get; set; }

		/// <summary>
		/// Typed as object, so System.Text.Json writes the value by its runtime type: true gives
		/// true, and a string gives quoted text.
		/// </summary>
		[JsonPropertyName("value")]
		public required object Value { get; set; }
	}
}
