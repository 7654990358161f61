/*
 * Builds the WebSocketEvent reporting that a device module loaded, with a versioned payload that
 * names the module and can also name an engine.
 */
namespace GG.Models.WebSocket.Events;
using System;
using System.Runtime;
using System.Text.Json.Serialization;

public static class DeviceModuleLoaded
{
	private static readonly string s_deviceModuleLoaded = "EVENT_DEVICE_MODULE_LOADED";

	public static WebSocketEvent Build(string moduleID, int? engineID = null)
	{
		return new WebSocketEvent
		{
			Event = s_deviceModuleLoaded,
			Data = new DeviceModuleLoadedDataV1
			{
				ModuleID = moduleID,
				EngineID = engineID,
			},
		};
	}

	internal sealed record DeviceModuleLoadedDataV1
	{
		/// <summary>
		/// Getter-only with an initializer, so every instance reports 1, and System.Text.Json still
		/// writes read-only properties.
		/// </summary>
		[JsonPropertyName("version")]
		public int Version { get; } = 1; // force consumers of data to always assume current data throughout app lifetime. Reload for fresh definition.

		[JsonPropertyName("moduleID")]
		public required string ModuleID { get; init; }

		/// <summary>
		/// Omitted when null, so Build("m1") sends data {"version":1,"moduleID":"m1"} with no
		/// engineID key.
		/// </summary>
		[JsonPropertyName("engineID")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
		public int? EngineID { get; init; }
	}
}
