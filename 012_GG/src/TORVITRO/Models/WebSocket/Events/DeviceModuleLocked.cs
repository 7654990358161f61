/*
 * Builds the WebSocketEvent reporting that a device module is locked, using the same versioned
 * payload shape as the module-loaded event.
 */
namespace GG.Models.WebSocket.Events;
using System;
using System.Runtime;
using System.Text.Json.Serialization;

public static class DeviceModuleLocked
{
	private static readonly string s_deviceModuleLocked = "EVENT_DEVICE_MODULE_LOCKED";

	public static WebSocketEvent Build(string moduleID, int? engineID = null)
	{
		return new WebSocketEvent
		{
			Event = s_deviceModuleLocked,
			Data = new DeviceModuleLockedDataV1
			{
				ModuleID = moduleID,
				EngineID = engineID,
			},
		};
	}

	internal sealed record DeviceModuleLockedDataV1
	{
		/// <summary>
		/// Getter-only with an initializer, so every instance reports 1, and System.Text.Json still
		/// writes read-only properties.
		/// </summary>
		[JsonPropertyName("version")]
		public int Version { get; } = 1;// force consumers of data to always assume current data throughout app lifetime. Reload for fresh definition.

		[JsonPropertyName("moduleID")]
		public required string ModuleID { get; init; }

		/// <summary>
		/// Omitted when null, so Build("m1", 2) includes "engineID":2, while Build("m1") sends no
		/// engineID key.
		/// </summary>
		[JsonPropertyName("engineID")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
		public int? EngineID { get; init; }
	}
}
