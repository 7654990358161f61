/*
 * Builds the WebSocketEvent reporting a failed app update download, carrying a failure count that
 * serializes as "failure_count".
 */
namespace GG.Models.WebSocket.Events;
using System.Runtime;
using System.Text.Json.Serialization;

public static class AppUpdateDownloadError
{
	private static readonly string s_appUpdateDownloadError = "EVENT_APP_UPDATE_DOWNLOAD_ERROR";

	/// <summary>
	/// The count is copied with no bounds applied, so Build(0) sends data {"failure_count":0}.
	/// </summary>
	public static WebSocketEvent Build(int failureCount)
	{
		return new WebSocketEvent
		{
			Event = s_appUpdateDownloadError,
			Data = new AppUpdateDownloadErrorData
			{
				FailureCount = failureCount,
			},
		};
	}

	internal sealed record AppUpdateDownloadErrorData
	{
		[JsonPropertyName("failure_count")]
		public int FailureCount { get; set; }
	}
}
