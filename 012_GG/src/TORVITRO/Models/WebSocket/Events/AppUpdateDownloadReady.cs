/*
 * Builds the WebSocketEvent signalling that a downloaded app update is ready, with Data left null
 * because this event has no fields.
 */
namespace GG.Models.WebSocket.Events;
using System.Runtime;
using System.Text.Json.Serialization;

public static class AppUpdateDownloadReady
{
	private static readonly string s_appUpdateDownloadReady = "EVENT_APP_UPDATE_DOWNLOAD_READY";

	public static WebSocketEvent Build()
	{
		return new WebSocketEvent
		{
			Event = s_appUpdateDownloadReady,
			Data = null,
		};
	}
}
