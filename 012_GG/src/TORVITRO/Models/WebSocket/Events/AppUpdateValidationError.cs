/*
 * Builds the WebSocketEvent reporting that a downloaded app update failed validation, carrying a
 * failure count serialized as "failure_count".
 */
namespace GG.Models.WebSocket.Events;
using System.Runtime;
using System.Text.Json.Serialization;

public static class AppUpdateValidationError
{
	private static readonly string s_appUpdateValidationError = "EVENT_APP_UPDATE_VALIDATION_ERROR";

	/// <summary>
	/// The count is copied with no bounds applied, so Build(3) sends data {"failure_count":3}.
	/// </summary>
	public static WebSocketEvent Build(int failureCount)
	{
		return new WebSocketEvent
		{
			Event = s_appUpdateValidationError,
			Data = new AppUpdateValidationErrorData
			{
				FailureCount = failureCount,
			},
		};
	}

	internal sealed record AppUpdateValidationErrorData
	{
		[JsonPropertyName("failure_count")]
		public int FailureCount { get; set; }
	}
}
