namespace QuaraTix.Api.Controllers.Public.V1
{
	using System;

	using Microsoft.AspNetCore.Mvc;

	using QuaraTix.Logging;
	using QuaraTix.Models.AudioSettings;
	using QuaraTix.Services.ChatMix;
	using QuaraTix.Services.Exceptions;

	/// <summary>
	/// 	The chat mix sub-feature.
	/// </summary>
	[Route("v1/[Controller]")]
	[ApiController]
	public class ChatMixController : ControllerBase
	{
		/// <summary>
		/// 	The chat mix service.
		/// </summary>
		private readonly IChatMixService _chatMixService;

		/// <summary>
		/// 	Instance of the logger, used to track information
		/// </summary>
		private readonly ILogger _logger;

		/// <summary>Initializes a new instance of the <see cref="ChatMixController"/> class.</summary>
		/// <param name="chatMixService">The chat mix service.</param>
		/// <exception cref="ArgumentNullException">ChatMixController must be initialized.</exception>
		public ChatMixController(IChatMixService chatMixService, ILogger logger)
		{
			// Both dependencies are checked here so a missing registration fails when the
			// controller is built.
			this._chatMixService = chatMixService ?? throw new ArgumentNullException(nameof(chatMixService));
			this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		/// <summary>Gets this object.</summary>
		/// <returns>The current chat mix.</returns>
		[HttpGet]
		public ChatMix? Get()
		{
			using (this._logger.TimeAnalysis())
			{
				// The result can be null when the service has no chat mix data yet.
				return this._chatMixService.Data;
			}
		}

		/// <summary>Puts the given balance.</summary>
		/// <param name="balance">The balance.</param>
		/// <param name="correlationId">The id to associate to this update operation.</param>
		/// <returns>The updated chat mix.</returns>
		[HttpPut]
		public ActionResult<ChatMix> Put(float balance, Guid correlationId = default)
		{
			using (this._logger.TimeAnalysis())
			{
				try
				{
					// The correlation id defaults to Guid.Empty when the caller leaves it out.
					var chatMix = new ChatMix
					              {
						              Balance = balance,
						              Id = correlationId
					              };

					// Update the chat mix
					this._chatMixService.SetChatMixFromUser(chatMix);
					// The stored data is copied with the caller's id, so the reply carries the
					// caller's correlation id whatever id the service kept.
					return this._chatMixService.Data with
					{
						Id = correlationId
					};
				}
				catch (ReadonlyResourceException e)
				{
					// Return forbidden when readonly
					return new ObjectResult(e) { StatusCode = 403 };
				}
			}
		}
	}
}
