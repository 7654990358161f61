namespace QuaraTix.Api.Controllers
{
	using System;
	using System.Net;
	using System.Threading.Tasks;

	using Microsoft.AspNetCore.Http;
	using Microsoft.AspNetCore.Mvc;

	using QuaraTix.IoC.Extensions;
	using QuaraTix.Services.GGWebSocket.Sockets.Server;

	/// <summary>A web socket controller.</summary>
	[Route("/")]
	[ApiController]
	[ApiExplorerSettings(IgnoreApi = true)]
	public class WebSocketController : ControllerBase
	{
		/// <summary>	The services.	</summary>
		private readonly IServiceProvider _services;

		/// <summary> The web socket connection manager.</summary>
		private readonly IWebSocketConnectionManager _webSocketConnectionManager;

		/// <summary>Initializes a new instance of the <see cref="WebSocketController"/> class.</summary>
		/// <param name="services">The services.</param>
		/// <param name="webSocketConnectionManager">The web socket connection manager.</param>
		/// <exception cref="ArgumentNullException">Must initialze services and webSocketConnectionManager.</exception>
		public WebSocketController(
			IServiceProvider services,
			IWebSocketConnectionManager webSocketConnectionManager
		)
		{
			this._services = services ?? throw new ArgumentNullException(nameof(services));
			this._webSocketConnectionManager = webSocketConnectionManager
			                                   ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
		}

		/// <summary>Connects this object.</summary>
		/// <returns>An asynchronous result.</returns>
		[Route("sock")]
		public async Task Connect()
		{
			// Plain HTTP requests to this route get 400 instead of being upgraded.
			if (this.HttpContext.WebSockets.IsWebSocketRequest)
			{
				using (var webSocket = await this.HttpContext.WebSockets.AcceptWebSocketAsync().ConfigureAwait(false))
				{
					// The connection completes this source when it ends; awaiting it keeps the
					// request, and with it the socket, alive for the whole session.
					var tcsConnect = new TaskCompletionSource<object>();
					using (var connection = this._services.CreateInstance<WebSocketConnection>(webSocket, tcsConnect))
					{
						// A new Guid per socket gives each connection its own key in the manager,
						// even when the same client reconnects.
						var connectionId = Guid.NewGuid();
						this._webSocketConnectionManager.AddConnection(connectionId, connection);

						// Without this await the using blocks would dispose the socket as soon as
						// it was registered.
						await tcsConnect.Task.ConfigureAwait(false);

						// The connection is removed before disposal, so the manager never holds a
						// connection that has already been disposed. This line is skipped if the
						// await throws.
						this._webSocketConnectionManager.RemoveConnection(connectionId);      
					}
				}
			}
			else
			{
				this.HttpContext.Response.StatusCode = (int)HttpStatusCode.BadRequest;
			}
		}
	}
}
