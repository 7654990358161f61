namespace QuaraTix.Api.Controllers.Public.V1
{
	using System;

	using Microsoft.AspNetCore.Mvc;

	using QuaraTix.Api.ExceptionHandlers;
	using QuaraTix.Logging;
	using QuaraTix.Models.AudioSettings;
	using QuaraTix.Services.Exceptions;
	using QuaraTix.Services.Redirections;

	/// <summary>
	/// 	Api for <see cref="ISteelSeriesRedirectionService"/>
	/// </summary>
	[Route("v1/[Controller]")]
	[ApiController]
	public class RedirectionController : ControllerBase
	{
		/// <summary>
		/// 	The steel series redirection service.
		/// </summary>
		private readonly ISteelSeriesRedirectionService _steelSeriesRedirectionService;

		/// <summary>
		/// 	Instance of the logger, used to track information
		/// </summary>
		private readonly ILogger _logger;

		/// <summary>Initializes a new instance of the <see cref="RedirectionController"/> class.</summary>
		/// <param name="steelSeriesRedirectionService">The steel series redirection service.</param>
		/// <exception cref="ArgumentNullException">Must initialize steelSeriesRedirectionService</exception>
		public RedirectionController(
			ISteelSeriesRedirectionService steelSeriesRedirectionService,
			ILogger logger
		)
		{
			// Both dependencies are checked here so a missing registration fails when the
			// controller is built.
			this._steelSeriesRedirectionService =
				steelSeriesRedirectionService ?? throw new ArgumentNullException(nameof(steelSeriesRedirectionService));
			this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		/// <summary>Sets target device.</summary>
		/// <exception cref="ReadonlyResourceException">Unable to be set. Prevented by external parameters.</exception>
		/// <exception cref="ArgumentException">Bad device name parameter entered</exception>
		/// <param name="deviceName">Name of the device.</param>
		/// <param name="dataflow">Specifies the data flow direction for a device.</param>
		/// <returns>An ActionResult.</returns>
		[HttpPut("target/{deviceName}/{dataflow}")]
		public IActionResult SetTargetDevice(string deviceName, DeviceDataFlow dataflow)
		{
			using (this._logger.TimeAnalysis())
			{
				// A false result is reported as a missing device (404). A
				// ReadonlyResourceException or ArgumentException is not caught here and goes to
				// the wider error handling.
				if (!this._steelSeriesRedirectionService.TrySetTargetDevice(deviceName, dataflow))
				{
					return this.NotFound(new ErrorMessage($"Device '{deviceName}' not found."));
				}

				return this.NoContent();
			}
		}
	}
}
