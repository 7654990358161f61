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
/// Manages parameters for the Streaming redirection.
/// </summary>
public class StreamRedirectionStreaming : StreamRedirection
{
	/// <inheritdoc />
	public override StreamRedirectionId Id => StreamRedirectionId.Streaming;

	/// <summary>
	/// Initializes a new instance of the <see cref="StreamRedirectionStreaming"/> class.
	/// </summary>
    /// <param name="redirectionEngine">The redirection engine.</param>
    /// <param name="streamRedirectionRepository">The stream redirection repository.</param>
    /// <param name="audioRepository">The audio repository.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="audioDevicesInformationService">The audio devices information service.</param>
    /// <param name="analyticsService">The analytics service.</param>
    public StreamRedirectionStreaming(
		IRedirectionEngine redirectionEngine,
		IStreamRedirectionRepository streamRedirectionRepository,
		IAudioRepository audioRepository,
		QuaraTix.Logging.ILogger logger,
		IAudioDevicesInformationService audioDevicesInformationService,
		IAnalyticsService analyticsService)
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
	public override void SetTargetDeviceId(string deviceId)
	{
		// Streaming uses the auxiliary outputs, so it runs alongside monitoring on the main
		// outputs; disabled roles get an empty id.
		RedirectionEngine.SetAuxOutputDeviceId(RedirectionId.Game, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Game) ? deviceId : string.Empty);
		RedirectionEngine.SetAuxOutputDeviceId(RedirectionId.Media, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Media) ? deviceId : string.Empty);
		RedirectionEngine.SetAuxOutputDeviceId(RedirectionId.MicCopy, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.ChatCapture) ? deviceId : string.Empty);
		RedirectionEngine.SetAuxOutputDeviceId(RedirectionId.Aux, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Aux) ? deviceId : string.Empty);
		RedirectionEngine.SetAuxOutputDeviceId(RedirectionId.Chat, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.ChatRender) ? deviceId : string.Empty);
		// Echo cancellation is told the streaming device regardless of the role flags.
		AudioRepository.SetAECStreamingDeviceId("ChatCapture", deviceId);
	}

	/// <inheritdoc />
	public override float GetVolume(DeviceRole role)
	{
		// ChatRender.Voice doesn't exist in the native layer. In that case,
		// we can use any redirection as they all return the same endpoint.
		if (role == DeviceRole.ChatCapture)
		{
			// Voice is read through the ChatRender auxiliary output, as it has no redirection of
			// its own.
			return RedirectionEngine.GetAuxOutputLinearGain(RedirectionId.MicCopy);
		}

		return RedirectionEngine.GetAuxOutputLinearGain(role.ToRedirectionId());
	}

	/// <inheritdoc />
	public override void SetVolume(DeviceRole role, float volume)
	{
		// ChatRender.Voice doesn't exist in the native layer. In that case,
		// we can use any redirection as they all return the same endpoint.
		if (role == DeviceRole.ChatCapture)
		{
			RedirectionEngine.SetAuxOutputLinearGain(RedirectionId.MicCopy, volume);
		}
		else
		{
			RedirectionEngine.SetAuxOutputLinearGain(role.ToRedirectionId(), volume);
		}
	}

	/// <inheritdoc />
	public override bool GetMute(DeviceRole role)
	{
		// ChatRender.Voice doesn't exist in the native layer. In that case,
		// we can use any redirection as they all return the same endpoint.
		if (role == DeviceRole.ChatCapture)
		{
			return RedirectionEngine.IsAuxOutputMuted(RedirectionId.MicCopy);
		}

		return RedirectionEngine.IsAuxOutputMuted(role.ToRedirectionId());
	}

	/// <inheritdoc />
	public override void SetMute(DeviceRole role, bool mute)
	{
		// ChatRender.Voice doesn't exist in the native layer. In that case,
		// we can use any redirection as they all return the same endpoint.
		if (role == DeviceRole.ChatCapture)
		{
			RedirectionEngine.SetAuxOutputMute(RedirectionId.MicCopy, mute);
		}
		else
		{
			RedirectionEngine.SetAuxOutputMute(role.ToRedirectionId(), mute);
		}
	}

	/// <inheritdoc/>
	protected override bool IsRunning(string deviceId) =>
			!string.IsNullOrEmpty(deviceId) && AudioDevicesInformationService.GetActiveAudioDevice(deviceId) is not null;
}
