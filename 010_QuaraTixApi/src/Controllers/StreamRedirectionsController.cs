namespace QuaraTix.Api.Controllers
{
	using System;
	using System.Collections.Generic;

	using Microsoft.AspNetCore.Mvc;

	using QuaraTix.Logging;
	using QuaraTix.Models.AudioSettings;
	using QuaraTix.Models.Redirection;
	using QuaraTix.Services.Redirections;

	/// <summary>
	/// 	A stream redirections controller.
	/// </summary>
	[Route("[Controller]")]
	[ApiController]
	public class StreamRedirectionsController : ControllerBase
	{
		/// <summary>
		/// 	The stream redirection service.
		/// </summary>
		private readonly IStreamRedirectionService _streamRedirectionService;

		/// <summary>
		/// 	Instance of the logger, used to track information
		/// </summary>
		private readonly ILogger _logger;

		/// <summary>Initializes a new instance of the <see cref="StreamRedirectionsController"/> class.</summary>
		/// <param name="streamRedirectionService">The stream redirection service.</param>
		/// <exception cref="ArgumentNullException">StreamRedirectionsController must be initialized.</exception>
		public StreamRedirectionsController(IStreamRedirectionService streamRedirectionService, ILogger logger)
		{
			// Both the service and the logger are checked here so a missing registration fails
			// when the controller is built.
			this._streamRedirectionService =
				streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
			this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		/// <summary>Get all stream redirections.</summary>
		/// <returns>
		/// 	The collection of <see cref="StreamRedirection"/> the audio plugin monitors.
		/// </returns>
		[HttpGet]
		public IEnumerable<StreamRedirection> Get()
		{
			using (this._logger.TimeAnalysis())
			{
				// The service's collection is returned as is and enumerated after the timing scope
				// ends, so serialization time is not measured.
				return this._streamRedirectionService.StreamRedirections;
			}
		}

		/// <summary>Sets the device of a stream redirection.</summary>
		/// <param name="id"> The Identifier.</param>
		/// <param name="deviceId">Identifier for the device.</param>
		/// /// <returns>The updated stream redirection.</returns>
		[HttpPut("{id}/deviceId/{deviceId}")]
		public StreamRedirection SetDevice(StreamRedirectionId id, string deviceId)
		{
			using (this._logger.TimeAnalysis())
			{
				// A null deviceId is passed through on purpose; RemoveDevice relies on this to
				// clear the device.
				return this._streamRedirectionService.SetDeviceId(id, deviceId);
			}
		}

		/// <summary>Removes the device of a stream redirection.</summary>
		/// <param name="id"> The Identifier.</param>
		/// /// <returns>The updated stream redirection.</returns>
		[HttpDelete("{id}/deviceId")]
		public StreamRedirection RemoveDevice(StreamRedirectionId id)
		{
			using (this._logger.TimeAnalysis())
			{
				// Removal reuses SetDevice with null, so the timing scope is entered twice, once
				// here and once inside SetDevice.
				return this.SetDevice(id, null);
			}
		}

		/// <summary>Sets the is stream redirection enabled flag.</summary>
		/// <param name="id"> The Identifier.</param>
		/// <param name="role">The audio role.</param>
		/// <param name="isEnabled">The flag to set on the device redirection state.</param>
		/// <returns>The updated stream redirection.</returns>
		[HttpPut("{id}/redirections/{role}/isEnabled/{isEnabled}")]
		public StreamRedirection SetIsEnabled(StreamRedirectionId id, DeviceRole role, bool isEnabled)
		{
			using (this._logger.TimeAnalysis())
			{
				// The flag applies to one role of one stream redirection, not to the whole
				// redirection.
				return this._streamRedirectionService.SetEnabled(id, role, isEnabled);
			}
		}

		/// <summary>Gets a value indicating whether this object is steaming monitoring enabled.</summary>
		/// <returns>Flag indicating whether this object is steaming monitoring allowed to be enabled.</returns>
		[HttpGet("isStreamMonitoringEnabled")]
		public bool GetIsStreamMonitoringEnabled()
		{
			using (this._logger.TimeAnalysis())
			{
				return this._streamRedirectionService.IsStreamMonitoringEnabled;
			}
		}

		/// <summary>Sets is stream monitoring enabled.</summary>
		/// <param name="isStreamMonitoringEnabled">Value to set on the stream monitoring feature.</param>
		/// <returns>Flag indicating if this feature was allowed to be set to the value.</returns>
		[HttpPut("isStreamMonitoringEnabled/{isStreamMonitoringEnabled}")]
		public bool SetIsStreamMonitoringEnabled(bool isStreamMonitoringEnabled)
		{
			using (this._logger.TimeAnalysis())
			{
				// The update may not take effect, for example while monitoring is locked, so the
				// result is read back afterwards.
				this._streamRedirectionService.UpdateStreamMonitoring(isStreamMonitoringEnabled);
				// The state is read again after the update so the caller learns whether the change
				// was allowed.
				return this._streamRedirectionService.IsStreamMonitoringEnabled;
			}
		}

		/// <summary>Gets a value indicating whether this object is steaming monitoring locked.</summary>
		/// <returns>Flag indicating whether this object is steaming monitoring locked by an external process.</returns>
		[HttpGet("isStreamMonitoringLocked")]
		public bool GetIsStreamMonitoringLocked()
		{
			using (this._logger.TimeAnalysis())
			{
				// The lock state is read only and is exposed so clients can tell why enabling
				// monitoring had no effect.
				return this._streamRedirectionService.IsStreamMonitoringLocked;
			}
		}
	}
}
