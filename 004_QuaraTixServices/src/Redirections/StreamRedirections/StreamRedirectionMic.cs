/*
 * Stream-mode microphone redirection. The stored device id becomes the input device of the
 * engine's Mic redirection, and each role's volume and mute map onto the output gain and mute of
 * that role's engine redirection. ForceEnabled is true, so the base TrySetEnabled always throws
 * for this redirection.
 */
namespace QuaraTix.Services.Redirections.StreamRedirections;

using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Redirections.RedirectionEngines;
using QuaraTix.Services.Redirections.Repository;
using QuaraTix.Logging;

/// <summary>
/// Manages parameters for the Stream Mic redirection.
/// </summary>
public class StreamRedirectionMic : StreamRedirection
{
	/// <inheritdoc />
	public override StreamRedirectionId Id => StreamRedirectionId.Mic;

	/// <inheritdoc />
	public override bool ForceEnabled => true;

	/// <summary>
	/// Initializes a new instance of the <see cref="StreamRedirectionMic"/> class.
	/// </summary>
    /// <param name="redirectionEngine">The redirection engine.</param>
    /// <param name="streamRedirectionRepository">The stream redirection repository.</param>
    /// <param name="audioRepository">The audio repository.</param>
    /// <param name="audioDevicesInformationService">The audio devices information service.</param>
    /// <param name="analyticsService">The analytics service.</param>
    /// <param name="logger">The logger.</param>
    public StreamRedirectionMic(
		IRedirectionEngine redirectionEngine,
		IStreamRedirectionRepository streamRedirectionRepository,
		IAudioRepository audioRepository,
		IAudioDevicesInformationService audioDevicesInformationService,
		IAnalyticsService analyticsService,
		QuaraTix.Logging.ILogger logger)
		: base(
		  streamRedirectionRepository,
		  audioDevicesInformationService,
		  analyticsService,
		  redirectionEngine,
		  audioRepository,
		  logger)
	{
	}

	/// <inheritdoc />
	public override bool TrySetDeviceId(string deviceId)
	{
		// Only an empty string is rejected; a null id passes the switch in ValidateDeviceId.
		ValidateDeviceId(deviceId);

		// Setting the current id again returns false without touching the engine.
		if (GetDeviceId() == deviceId)
		{
			return false;
		}

		StreamRedirectionRepository.SetDeviceId(Id, deviceId);
		// The repository write must come first because ApplyStreamModeRedirection reads the id
		// back from the repository. The engine's Mic redirection is switched on before that input
		// device is applied.
		RedirectionEngine.SetEnabled(RedirectionId.Mic, true);
		ApplyStreamModeRedirection();

		return true;
	}

	/// <inheritdoc />
	public override void SetTargetDeviceId(string deviceId)
	{
		// ApplyStreamModeRedirection passes an empty string here when the stored id is empty or
		// names no active device.
		RedirectionEngine.SetInputDeviceId(RedirectionId.Mic, deviceId);
	}

	/// <inheritdoc />
	public override float GetVolume(DeviceRole role)
	{
		// Unlike Monitoring and Streaming, ChatCapture gets no MicCopy special case; every role
		// goes through ToRedirectionId.
		var id = role.ToRedirectionId();

		return RedirectionEngine.GetOutputLinearGain(id);
	}

	/// <inheritdoc />
	public override void SetVolume(DeviceRole role, float volume)
	{
		var id = role.ToRedirectionId();

		RedirectionEngine.SetOutputLinearGain(id, volume);
	}

	/// <inheritdoc />
	public override bool GetMute(DeviceRole role)
	{
		var id = role.ToRedirectionId();

		return RedirectionEngine.IsOutputMuted(id);
	}

	/// <inheritdoc />
	public override void SetMute(DeviceRole role, bool mute)
	{
		var id = role.ToRedirectionId();

		RedirectionEngine.SetOutputMute(id, mute);
	}

	/// <inheritdoc/>
	protected override bool IsRunning(string deviceId) => !string.IsNullOrEmpty(deviceId) && RedirectionEngine.IsRunning(RedirectionId.Mic);

	/// <inheritdoc />
	protected override IEnumerable<StreamRedirectionStatus> GetStatus()
	{
		// An empty sequence, so the model from GetStreamRedirectionModel carries no per-role
		// enabled status for Mic.
		return Array.Empty<StreamRedirectionStatus>();
	}
}
