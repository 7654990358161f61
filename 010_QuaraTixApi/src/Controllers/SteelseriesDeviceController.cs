namespace QuaraTix.Api.Controllers
{
	using System;

	using Microsoft.AspNetCore.Mvc;

	using QuaraTix.Models.Onboarding;
	using QuaraTix.Services.SteelseriesDevice;

	/// <summary>
	/// 	A STEELSERIES device controller.
	/// </summary>
	[Route("[Controller]")]
	[ApiController]
	public class SteelseriesDeviceController : ControllerBase
	{
		/// <summary>
		/// 	The STEELSERIES device service.
		/// </summary>
		private readonly ISteelseriesDeviceService _steelseriesDeviceService;

		/// <summary>Initializes a new instance of the <see cref="SteelseriesDeviceController"/> class.</summary>
		/// <param name="steelseriesDeviceService">The STEELSERIES device service.</param>
		/// <exception cref="ArgumentNullException">Must initialize steelseriesDeviceService</exception>
		public SteelseriesDeviceController(ISteelseriesDeviceService steelseriesDeviceService)
		{
			// The service is required; a null one fails at construction, so the actions never
			// check for it.
			this._steelseriesDeviceService = steelseriesDeviceService
			                                 ?? throw new ArgumentNullException(nameof(steelseriesDeviceService));
		}

		/// <summary>Get first compatible device.</summary>
		/// <returns>Steelseries device</returns>
		[HttpGet("firstDevice")]
		public SteelSeriesAudioDevice GetFirstDevice()
		{
			// This route does no timing or logging, unlike the other controllers, and returns
			// whatever the service picks as the first eligible device.
			return this._steelseriesDeviceService.GetFirstEligibleDevice();
		}

		/// <summary>Get preferred device.</summary>
		/// <param name="deviceName">Name of the device.</param>
		/// <returns>specified Steelseries device</returns>
		[HttpGet("preferredDevice/{deviceName}")]
		public SteelSeriesAudioDevice GetPreferredDevice(string deviceName)
		{
			// The device name is taken raw from the route path, and the match is left to the
			// service.
			return this._steelseriesDeviceService.GetEligibleDevice(deviceName);
		}
	}
}
