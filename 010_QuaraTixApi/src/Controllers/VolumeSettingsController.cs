namespace QuaraTix.Api.Controllers
{
	using System;
	using System.Collections.Generic;

	using Microsoft.AspNetCore.Mvc;

	using QuaraTix.Logging;
	using QuaraTix.Models.Volumes;
	using QuaraTix.Models.Volumes.Socket;
	using QuaraTix.Services.Volume;

	/// <summary>
	/// 	A SONAR API controller.
	/// </summary>
	[Area(nameof(VolumeSettings))]
	[ApiController]
	[Route("[Area]")]
	public class VolumeSettingsController : ControllerBase
	{
		/// <summary>
		/// 	The volume control.
		/// </summary>
		private readonly IVolumeService _volumeService;

		/// <summary>
		/// 	Instance of the logger, used to track information
		/// </summary>
		private readonly ILogger _logger;

		/// <summary>Initializes a new instance of the <see cref="VolumeSettingsController"/> class.</summary>
		/// <param name="volumeService">The volume control.</param>
		/// <exception cref="ArgumentNullException">VolumeSettingsController must be initialized.</exception>
		public VolumeSettingsController(IVolumeService volumeService, ILogger logger)
		{
			// Both dependencies are checked here so a missing registration fails when the
			// controller is built.
			this._volumeService = volumeService ?? throw new ArgumentNullException(nameof(volumeService));
			this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		/// <summary>
		/// Gets the device volumes.
		/// </summary>
		/// <returns>The volumes of the devices.</returns>
		[HttpGet("devices/volumes")]
		public IEnumerable<DeviceVolume> GetDeviceVolumes()
		{
			using (this._logger.TimeAnalysis())
			{
				// Device volumes are returned as the service gives them, with no filtering.
				return this._volumeService.GetDeviceVolumes();
			}
		}

		/// <summary>Sets device volume.</summary>
		/// <param name="deviceId">Identifier for the device.</param>
		/// <param name="volume">The volume to set on the device.</param>
		/// <returns>The updated device volume 0 - 1.</returns>
		[HttpPut("devices/{deviceId}/volume/{volume}")]
		public float SetDeviceVolume(string deviceId, float volume)
		{
			// The volume goes to the service unchecked; the return value is the applied volume,
			// which may differ from the input.
			using (this._logger.TimeAnalysis())
			{
				// The documented result range is 0 to 1, so callers should use the returned value
				// rather than the one they sent.
				return this._volumeService.SetDeviceVolume(deviceId, volume);
			}
		}
	}
}
