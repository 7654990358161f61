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
/// Manages parameters for the Monitoring redirection.
/// </summary>
public class StreamRedirectionMonitoring : StreamRedirection
{
	/// <inheritdoc />
	public override StreamRedirectionId Id => StreamRedirectionId.Monitoring;

    /// <summary>
    /// Initializes a new instance of the <see cref="StreamRedirectionMonitoring"/> class.
    /// </summary>
    /// <param name="redirectionEngine">The redirection engine.</param>
    /// <param name="streamRedirectionRepository">The stream redirection repository.</param>
    /// <param name="audioRepository">The audio repository.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="audioDevicesInformationService">The audio devices information service.</param>
    /// <param name="analyticsService">The analytics service.</param>
    public StreamRedirectionMonitoring(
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
		// Each role is routed to the device only when enabled for monitoring; a disabled role gets
		// an empty id so its output is detached.
		RedirectionEngine.SetOutputDeviceId(RedirectionId.Game, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Game) ? deviceId : string.Empty);
		RedirectionEngine.SetOutputDeviceId(RedirectionId.Media, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Media) ? deviceId : string.Empty);
		RedirectionEngine.SetOutputDeviceId(RedirectionId.MicCopy, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.ChatCapture) ? deviceId : string.Empty);
		RedirectionEngine.SetOutputDeviceId(RedirectionId.Aux, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Aux) ? deviceId : string.Empty);
		RedirectionEngine.SetOutputDeviceId(RedirectionId.Chat, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.ChatRender) ? deviceId : string.Empty);
		// Echo cancellation is told the monitoring device whatever the role flags say.
		AudioRepository.SetAECMonitorDeviceId("ChatCapture", deviceId);
		SetMicPlayerDeviceId(deviceId); // Legacy Mic Monitor with Monitoring redirection
	}

	/// <inheritdoc />
	public override float GetVolume(DeviceRole role)
	{
		// ChatRender.Voice doesn't exist in the native layer. In that case,
		// we can use any redirection as they all return the same endpoint.
		if (role == DeviceRole.ChatCapture)
		{
			// Voice has no redirection of its own, so ChatRender stands in for it.
			return RedirectionEngine.GetOutputLinearGain(RedirectionId.MicCopy);
		}

		return RedirectionEngine.GetOutputLinearGain(role.ToRedirectionId());
	}

	/// <inheritdoc />
	public override void SetVolume(DeviceRole role, float volume)
	{
		// ChatRender.Voice doesn't exist in the native layer. In that case,
		// we can use any redirection as they all return the same endpoint.
		if (role == DeviceRole.ChatCapture)
		{
			RedirectionEngine.SetOutputLinearGain(RedirectionId.MicCopy, volume);
		}
		else
		{
			RedirectionEngine.SetOutputLinearGain(role.ToRedirectionId(), volume);
		}
	}

	/// <inheritdoc />
	public override bool GetMute(DeviceRole role)
	{
		// ChatRender.Voice doesn't exist in the native layer. In that case,
		// we can use any redirection as they all return the same endpoint.
		if (role == DeviceRole.ChatCapture)
		{
			return RedirectionEngine.IsOutputMuted(RedirectionId.MicCopy);
		}

		return RedirectionEngine.IsOutputMuted(role.ToRedirectionId());
	}

	/// <inheritdoc />
	public override void SetMute(DeviceRole role, bool mute)
	{
		// ChatRender.Voice doesn't exist in the native layer. In that case,
		// we can use any redirection as they all return the same endpoint.
		if (role == DeviceRole.ChatCapture)
		{
			RedirectionEngine.SetOutputMute(RedirectionId.MicCopy, mute);
		}
		else
		{
			RedirectionEngine.SetOutputMute(role.ToRedirectionId(), mute);
		}
	}

	/// <inheritdoc/>
	protected override bool IsRunning(string deviceId) =>
			!string.IsNullOrEmpty(deviceId) && AudioDevicesInformationService.GetActiveAudioDevice(deviceId) is not null;

	private void SetMicPlayerDeviceId(string? value)
	{
		// Legacy Mic Monitor with Monitoring redirection
		RedirectionEngine.SetOutputDeviceId(RedirectionId.MicPlayer, value ?? string.Empty);

		// The warning fires only when mic monitor is enabled but left without a device.
		if (RedirectionEngine.IsEnabled(RedirectionId.MicPlayer) && string.IsNullOrEmpty(value))
		{
			Logger.Warning("Cannot continue mic recorder redirection without device");
		}
	}
}
