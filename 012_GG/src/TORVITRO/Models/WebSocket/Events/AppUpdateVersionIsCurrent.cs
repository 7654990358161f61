/*
 * Builds the WebSocketEvent telling listeners that the installed app version is already current,
 * with Data left null because the event has no fields.
 */
namespace GG.Models.WebSocket.Events;
using System.Runtime;
using System.Text.Json.Serialization;

public static class AppUpdateVersionIsCurrent
{
	private static readonly string s_appUpdateVersionIsCurrent = "EVENT_APP_UPDATE_VERSION_IS_CURRENT";

	public static WebSocketEvent Build()
	{
		return new WebSocketEvent
		{
			Event = s_appUpdateVersionIsCurrent,
			Data = null,
		};
	}
}
