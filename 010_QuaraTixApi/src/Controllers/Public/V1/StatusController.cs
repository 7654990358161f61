namespace QuaraTix.Api.Controllers.Public.V1
{
	using System;

	using Microsoft.AspNetCore.Mvc;

	using QuaraTix.Logging;
	using QuaraTix.Models.Events.Status;
	using QuaraTix.Services.SonarStatus;

	/// <summary>
	/// 	A SONAR status API.
	/// </summary>
	[Route("v1/[Controller]")]
	[ApiController]
	public class StatusController : ControllerBase
	{
		/// <summary>
		/// 	The status service.
		/// </summary>
		private readonly IStatusService _statusService;

		/// <summary>
		/// 	Instance of the logger, used to track information
		/// </summary>
		private readonly ILogger _logger;

		/// <summary>Initializes a new instance of the <see cref="StatusController"/> class.</summary>
		/// <param name="statusService">The status service.</param>
		/// <exception cref="ArgumentNullException">StatusController must be initialized.</exception>
		public StatusController(IStatusService statusService, ILogger logger)
		{
			// Both dependencies are checked here so a missing registration fails when the
			// controller is built.
			this._statusService = statusService ?? throw new ArgumentNullException(nameof(statusService));
			this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		/// <summary>Gets this object.</summary>
		/// <returns>The application status.</returns>
		[HttpGet]
		public AppStatus Get()
		{
			using (this._logger.TimeAnalysis())
			{
				// The status is built by the service on each request; nothing is cached here.
				return this._statusService.GetStatus();
			}
		}
	}
}
