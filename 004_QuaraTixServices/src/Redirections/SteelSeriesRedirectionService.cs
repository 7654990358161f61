/*
 * Points SteelSeries audio at a device chosen by name. TrySetTargetDevice looks up an eligible
 * device and hands its render id, its capture id or both to whichever redirection service matches
 * the current mode. Classic mode uses the classic service, Stream mode uses the Monitoring and Mic
 * stream redirections, and any other mode changes nothing. The mode is read again on every render
 * or capture step.
 */
namespace QuaraTix.Services.Redirections;

using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Modes;
using QuaraTix.Services.Mode;
using QuaraTix.Services.SteelseriesDevice;

/// <summary>
/// Service class to handle SteelSeries redirections.
/// </summary>
public class SteelSeriesRedirectionService : ISteelSeriesRedirectionService
{
	private readonly IModeService _modeService;
	private readonly IClassicRedirectionService _classicRedirectionService;
	private readonly IStreamRedirectionService _streamRedirectionService;
	private readonly ISteelseriesDeviceService _steelseriesDeviceService;

	/// <summary>Initializes a new instance of the <see cref="SteelSeriesRedirectionService"/> class.</summary>
    /// <param name="modeService">The mode service.</param>
    /// <param name="classicRedirectionService">The classic redirection service.</param>
    /// <param name="streamRedirectionService">The stream redirection service.</param>
    /// <param name="steelseriesDeviceService">The SteelSeries device service.</param>
    public SteelSeriesRedirectionService(IModeService modeService, IClassicRedirectionService classicRedirectionService, IStreamRedirectionService streamRedirectionService, ISteelseriesDeviceService steelseriesDeviceService)
    {
        _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));
		_classicRedirectionService = classicRedirectionService ?? throw new ArgumentNullException(nameof(classicRedirectionService));
        _streamRedirectionService = streamRedirectionService ?? throw new ArgumentNullException(nameof(streamRedirectionService));
        _steelseriesDeviceService = steelseriesDeviceService ?? throw new ArgumentNullException(nameof(steelseriesDeviceService));
	}

	/// <inheritdoc/>
	public bool TrySetTargetDevice(string deviceName, DeviceDataFlow dataflow)
	{
		// Null, empty or whitespace names throw before any device lookup.
		ArgumentException.ThrowIfNullOrWhiteSpace(deviceName);

		var normalDevice = _steelseriesDeviceService.GetEligibleDevice(deviceName);

		// A name with no eligible device returns false and changes no redirection.
		if (normalDevice is not null)
		{
			SetRedirections(normalDevice, dataflow);
			return true;
		}

		return false;
	}

	private void SetRedirections(Models.Onboarding.SteelSeriesAudioDevice device, DeviceDataFlow dataflow)
	{
		// Render uses only RenderId and Capture only CaptureId, while All applies render first and
		// then capture. Any other flow value falls through the switch without changes.
		switch(dataflow)
		{
			case DeviceDataFlow.Render:
				{
					SetRenderRedirections(device.RenderId);
					break;
				}
			case DeviceDataFlow.Capture:
				{
					SetCaptureRedirections(device.CaptureId);
					break;
				}
			case DeviceDataFlow.All:
				{
					SetRenderRedirections(device.RenderId);
					SetCaptureRedirections(device.CaptureId);
					break;
				}
		}
	}

	private void SetRenderRedirections(string deviceId)
	{
		// Classic mode sets the render id through the classic service's render-specific call,
		// while Stream mode sends it to the Monitoring stream redirection.
		if (_modeService.ModeId.Equals(ModeId.Classic))
		{
			_classicRedirectionService.SetRenderRedirectionsDeviceId(deviceId);
		}
		else if (_modeService.ModeId.Equals(ModeId.Stream))
		{
			_streamRedirectionService.SetDeviceId(Models.Redirection.StreamRedirectionId.Monitoring, deviceId);
		}
	}

	private void SetCaptureRedirections(string deviceId)
	{
		// In both modes the capture id goes to a Mic redirection: the classic one or the stream
		// one.
		if (_modeService.ModeId.Equals(ModeId.Classic))
		{
			_classicRedirectionService.SetDeviceId(Models.Redirection.RedirectionId.Mic, deviceId);
		}
		else if (_modeService.ModeId.Equals(ModeId.Stream))
		{
			_streamRedirectionService.SetDeviceId(Models.Redirection.StreamRedirectionId.Mic, deviceId);
		}
	}
}
