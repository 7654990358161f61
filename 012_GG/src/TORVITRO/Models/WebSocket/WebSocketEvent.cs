namespace GG.Models.WebSocket;
using System.Text.Json.Serialization;
using GG.Models.Eventing;

public record WebSocketEvent
{
	[JsonPropertyName("event")]
	public required string Event { get; set; }

	/// <summary>
	/// Declared as object so System.Text.Json writes the payload by its runtime type, including
	/// each builder's internal record.
	/// </summary>
	[JsonPropertyName("data")]
	public object? Data { get; set; } // get type to pass in websocket

	// Implicit conversion from WebSocketEvent to EventMessage
	public static implicit operator EventMessage(WebSocketEvent message)
	{
		return new EventMessage
		{
			Event = message.Event,
			Data = message.Data
		};
	}

	// Implicit conversion from EventMessage to WebSocketEvent
	public static implicit operator WebSocketEvent(EventMessage message)
	{
		return new WebSocketEvent
		{
			Event = message.Event,
			Data = message.Data
		};
	}
}
