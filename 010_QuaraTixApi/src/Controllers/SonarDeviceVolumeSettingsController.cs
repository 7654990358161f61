namespace QuaraTix.Api.Controllers
{
	using System;

	using Microsoft.AspNetCore.Mvc;

	using QuaraTix.Logging;
	using QuaraTix.Models.AudioSettings;
	using QuaraTix.Models.Redirection;
	using QuaraTix.Models.Volumes;
	using QuaraTix.Services.SonarDevices;

	/// <summary>
	/// 	A SONAR API controller.
	/// </summary>
	[Area(nameof(VolumeSettings))]
	[ApiController]
	[Route("[Area]")]
	public class SonarDeviceVolumeSettingsController : ControllerBase
	{
		/// <summary>
		/// 	The Sonar device volume control.
		/// </summary>
		private readonly ISonarDeviceVolumeService _sonarDeviceVolumeService;

		/// <summary>
		/// 	Instance of the logger, used to track information
		/// </summary>
		private readonly ILogger _logger;

		/// <summary>Initializes a new instance of the <see cref="SonarDeviceVolumeSettingsController"/> class.</summary>
		/// <param name="sonarDeviceVolumeService">The sonar device volume control.</param>
		/// <exception cref="ArgumentNullException">SonarDeviceVolumeSettingsController must be initialized.</exception>
		public SonarDeviceVolumeSettingsController(ISonarDeviceVolumeService sonarDeviceVolumeService, ILogger logger)
		{
			// Both dependencies are checked here so a missing registration fails when the
			// controller is built rather than on the first request.
			this._sonarDeviceVolumeService =
				sonarDeviceVolumeService ?? throw new ArgumentNullException(nameof(sonarDeviceVolumeService));
			this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		/// <summary>
		/// Gets the classic mode volume settings.
		/// </summary>
		/// <returns>Volume settings of Sonar.</returns>
		[HttpGet("classic")]
		public VolumeInfo GetClassicVolumeSettings()
		{
			// The timing scope wraps the service call, so the measured time covers only the
			// service work and ends when the result is returned.
			using (this._logger.TimeAnalysis())
			{
				// The controller adds nothing to the service result; every route here returns the
				// full volume settings rather than just the changed value.
				return this._sonarDeviceVolumeService.GetClassicVolumeSettings();
			}
		}

		/// <summary>
		/// Sets the Master volume of the classic mode device.
		/// </summary>
		/// <remarks>
		/// The value is expected to range from 0 to 100. Actual value is inverse percentage, ranging from -∞ to 0;
		/// </remarks>
		/// <param name="masterVolume">The new value for master volume.</param>
		/// <returns>The new volume settings of SONAR.</returns>
		[HttpPut("classic/Master/Volume/{masterVolume}")]
		public VolumeInfo SetClassicMasterVolume(float masterVolume)
		{
			// The route value is passed on unchanged; no range check happens here, so any float
			// the route binder accepts reaches the service.
			using (this._logger.TimeAnalysis())
			{
				// The remarks describe a 0 to 100 input; any mapping to the inverse percentage is
				// left to the service.
				return this._sonarDeviceVolumeService.SetClassicMasterVolume(masterVolume);
			}
		}

		/// <summary>
		/// Sets the Master mute state of the classic mode device.
		/// </summary>
		/// <param name="masterMute">The value to set master mute state to.</param>
		/// <returns>The new volume settings of SONAR.</returns>
		[HttpPut("classic/Master/Mute/{masterMute}")]
		public VolumeInfo SetClassicMasterMute(bool masterMute)
		{
			// The mute flag is bound from the route, so a value that is not a boolean fails model
			// binding before this method runs.
			using (this._logger.TimeAnalysis())
			{
				return this._sonarDeviceVolumeService.SetClassicMasterMute(masterMute);
			}
		}

		/// <summary>
		/// Sets the classic volume.
		/// </summary>
		/// <param name="role">The audio role.</param>
		/// <param name="volume">The classic mode volume.</param>
		/// <remarks>
		/// Volume is expected to range from 0 to 100. Actual value is inverse percentage, ranging from -∞ to 0;
		/// </remarks>
		/// <returns>The new volume settings of SONAR.</returns>
		[HttpPut("classic/{role}/Volume/{volume}")]
		public VolumeInfo SetClassicVolume(DeviceRole role, float volume)
		{
			// The role comes from the route as a DeviceRole, and an unknown role name fails
			// binding under ApiController validation.
			using (this._logger.TimeAnalysis())
			{
				// The master volume has its own route, so this call covers only per-role volumes.
				return this._sonarDeviceVolumeService.SetClassicVolume(role, volume);
			}
		}

		/// <summary>
		/// Sets the classic mute.
		/// </summary>
		/// <param name="role">The audio role.</param>
		/// <param name="mute">The classic mode mute state.</param>
		/// <returns>The new volume settings of SONAR.</returns>
		[HttpPut("classic/{role}/Mute/{mute}")]
		public VolumeInfo SetClassicMute(DeviceRole role, bool mute)
		{
			// Muting a role goes through the same VolumeInfo return path as the other setters, so
			// callers can refresh from one payload.
			using (this._logger.TimeAnalysis())
			{
				return this._sonarDeviceVolumeService.SetClassicMute(role, mute);
			}
		}

		/// <summary>
		/// Gets the streamer mode volume settings.
		/// </summary>
		/// <returns>Volume settings of Sonar.</returns>
		[HttpGet("streamer")]
		public VolumeInfo GetStreamerVolumeSettings()
		{
			// Streamer settings are read separately from classic settings; the two modes are not
			// merged here.
			using (this._logger.TimeAnalysis())
			{
				return this._sonarDeviceVolumeService.GetStreamerVolumeSettings();
			}
		}

		/// <summary>
		/// Sets the master volume of a streaming device.
		/// </summary>
		/// <param name="id">The streaming device id.</param>
		/// <param name="masterVolume">The value to set the master volume to.</param>
		/// <returns>The new volume settings of Sonar.</returns>
		[HttpPut("streamer/{id}/master/volume/{masterVolume}")]
		public VolumeInfo SetStreamerMasterVolume(StreamRedirectionId id, float masterVolume)
		{
			// The streamer routes take a StreamRedirectionId, so each streaming device is set on
			// its own rather than all at once.
			using (this._logger.TimeAnalysis())
			{
				return this._sonarDeviceVolumeService.SetStreamerMasterVolume(id, masterVolume);
			}
		}

		/// <summary>
		/// Sets the Master mute state of a streaming device.
		/// </summary>
		/// <param name="id">The streaming device id.</param>
		/// <param name="masterMute">The new mute state of master.</param>
		/// <returns>The new volume settings of Sonar.</returns>
		[HttpPut("streamer/{id}/master/isMuted/{masterMute}")]
		public VolumeInfo SetStreamerMasterMute(StreamRedirectionId id, bool masterMute)
		{
			// Only the master mute of the given stream is changed; per-role mutes use the separate
			// route below.
			using (this._logger.TimeAnalysis())
			{
				return this._sonarDeviceVolumeService.SetStreamerMasterMute(id, masterMute);
			}
		}

		/// <summary>
		/// Sets the streaming volume.
		/// </summary>
		/// <param name="id">The streaming device id.</param>
		/// <param name="role">The audio role.</param>
		/// <param name="value">The volume to set on the streaming device.</param>
		/// <returns>The new volume settings of Sonar.</returns>
		[HttpPut("streamer/{id}/{role}/volume/{value}")]
		public VolumeInfo SetStreamerVolume(StreamRedirectionId id, DeviceRole role, float value)
		{
			// The action name SetStreamerVolume maps to the service's SetStreamingVolume, so
			// search for both names when tracing it.
			using (this._logger.TimeAnalysis())
			{
				return this._sonarDeviceVolumeService.SetStreamingVolume(id, role, value);
			}
		}

		/// <summary>
		/// Sets the streaming mute.
		/// </summary>
		/// <param name="id">The streaming device id.</param>
		/// <param name="role">The audio role.</param>
		/// <param name="value">The mute state of the streaming device.</param>
		/// <returns>The new volume settings of Sonar.</returns>
		[HttpPut("streamer/{id}/{role}/isMuted/{value}")]
		public VolumeInfo SetStreamerMute(StreamRedirectionId id, DeviceRole role, bool value)
		{
			// The value is a per-role mute for one stream id, unlike the classic mute, which has
			// no id.
			using (this._logger.TimeAnalysis())
			{
				return this._sonarDeviceVolumeService.SetStreamingMute(id, role, value);
			}
		}
	}
}
