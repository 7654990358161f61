/*
 * Builds the WebSocketEvent announcing that an app update can be installed, carrying the new
 * version string and whether the update is mandatory, serialized as "new_version" and
 * "update_required".
 */
namespace GG.Models.WebSocket.Events;
using System.Runtime;
using System.Text.Json.Serialization;

public static class AppUpdateInstallReady
{
	private static readonly string s_appUpdateInstallReady = "EVENT_APP_UPDATE_INSTALL_READY";

	public static WebSocketEvent Build(string newVersion, bool updateRequired)
	{
		return new WebSocketEvent
		{
			Event = s_appUpdateInstallReady,
			Data = new AppUpdateInstallReadyData
			{
				NewVersion = newVersion,
				UpdateRequired = updateRequired,
			},
		};
	}

	internal sealed record AppUpdateInstallReadyData
	{
		[JsonPropertyName("new_version")]
		public required string NewVersion { get; set; }

		/// <summary>
		/// Not marked required, so any instance created without setting it holds false.
		/// </summary>
		[JsonPropertyName("update_required")]
		public bool UpdateRequired { get; set; }
	}
}
