/*
 * Builds the WebSocketEvent reporting app update download progress as a single integer serialized
 * under "progress".
 */
namespace GG.Models.WebSocket.Events;
using System;
using System.Runtime;
using System.Text.Json.Serialization;

public static class AppUpdateDownloadProgress
{
	private static readonly string s_appUpdateDownloadProgress = "EVENT_APP_UPDATE_DOWNLOAD_PROGRESS";

	/// <summary>
	/// The value is copied as given: Build(40) sends data {"progress":40}, and nothing limits it to
	/// 0 to 100.
	/// </summary>
	public static WebSocketEvent Build(int progress)
	{
		return new WebSocketEvent
		{
			Event = s_appUpdateDownloadProgress,
			Data = new AppUpdateDownloadProgressData
			{
				Progress = progress,
			},
		};
	}

	internal sealed record AppUpdateDownloadProgressData
	{
		[JsonPropertyName("progress")]
		public int Progress { get; set; }
	}
}
