namespace QuaraTix.Services.Redirections.StreamRedirections;

using System.Collections.Generic;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Models;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.Redirections.RedirectionEngines;
using QuaraTix.Services.Redirections.Repository;
using QuaraTix.Logging;

/// <summary>
/// Abstract class to manage Stream redirections.
/// </summary>
public abstract class StreamRedirection : IStreamRedirection
{
	/// <summary>
	/// Roles whose enabled state can be read or toggled; Console is excluded and rejected by the
	/// enable paths.
	/// </summary>
	private static readonly List<DeviceRole> _validRoles =
	[
		DeviceRole.ChatCapture,
		DeviceRole.Media,
		DeviceRole.Game,
		DeviceRole.Aux,
		DeviceRole.ChatRender,
	];

	private readonly IAnalyticsService _analyticsService;

	protected readonly IStreamRedirectionRepository StreamRedirectionRepository;
	protected readonly IAudioRepository AudioRepository;
	protected readonly IAudioDevicesInformationService AudioDevicesInformationService;
	protected readonly IRedirectionEngine RedirectionEngine;
	protected readonly QuaraTix.Logging.ILogger Logger;

	/// <summary>
	/// The friendly name of the current target device, as last sent to analytics.
	/// </summary>
	protected string TargetFriendlyName = string.Empty;

	private readonly string _deviceAnalyticId;

	/// <inheritdoc />
	public abstract StreamRedirectionId Id
	{
		get;
	}

	/// <summary>
	/// Gets a value indicating whether the redirection is forced enabled (cannot be disabled).
	/// </summary>
	public virtual bool ForceEnabled => false;

	/// <summary>
	/// Initializes a new instance of the <see cref="StreamRedirection"/> class.
	/// </summary>
    /// <param name="streamRedirectionRepository">The stream redirection repository.</param>
    /// <param name="audioDevicesInformationService">The audio devices information service.</param>
    /// <param name="analyticsService">The analytics service.</param>
    /// <param name="redirectionEngine">The redirection engine.</param>
    /// <param name="audioRepository">The audio repository.</param>
    /// <param name="logger">The logger.</param>
    protected StreamRedirection(
		IStreamRedirectionRepository streamRedirectionRepository,
		IAudioDevicesInformationService audioDevicesInformationService,
		IAnalyticsService analyticsService,
		IRedirectionEngine redirectionEngine,
		IAudioRepository audioRepository,
		QuaraTix.Logging.ILogger logger)
	{
		RedirectionEngine = redirectionEngine ?? throw new ArgumentNullException(nameof(redirectionEngine));
		AudioRepository = audioRepository ?? throw new ArgumentNullException(nameof(audioRepository));
		StreamRedirectionRepository = streamRedirectionRepository ?? throw new ArgumentNullException(nameof(streamRedirectionRepository));
		AudioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
		_analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
		Logger = logger ?? throw new ArgumentNullException(nameof(logger));

		// Id is abstract and read here inside the base constructor, so derived implementations
		// must not depend on their own constructor having run.
		_deviceAnalyticId = $"{Id}.redirectionDeviceSetting";
	}

	/// <summary>
	/// Sets the target device identifier on the native redirections.
	/// </summary>
	/// <param name="deviceId">The device identifier.</param>
	public abstract void SetTargetDeviceId(string deviceId);

	/// <summary>
	/// Gets the volume for the given role.
	/// </summary>
	/// <param name="role">The role.</param>
	/// <returns>The linear volume.</returns>
	public abstract float GetVolume(DeviceRole role);

	/// <summary>
	/// Sets the volume for the given role.
	/// </summary>
	/// <param name="role">The role.</param>
	/// <param name="volume">The linear volume.</param>
	public abstract void SetVolume(DeviceRole role, float volume);

	/// <summary>
	/// Gets the mute state for the given role.
	/// </summary>
	/// <param name="role">The role.</param>
	/// <returns><c>true</c> if muted.</returns>
	public abstract bool GetMute(DeviceRole role);

	/// <summary>
	/// Sets the mute state for the given role.
	/// </summary>
	/// <param name="role">The role.</param>
	/// <param name="mute">The mute state.</param>
	public abstract void SetMute(DeviceRole role, bool mute);

	/// <inheritdoc/>
	public string GetDeviceId()
	{
		using(Logger.TimeAnalysis())
		{
			// The persisted device id is the source of truth; it can name a device that is no
			// longer active.
			return StreamRedirectionRepository.GetDeviceId(Id);
		}
	}

	/// <inheritdoc/>
	public virtual bool TrySetDeviceId(string deviceId)
	{
		ValidateDeviceId(deviceId);

		// Setting the same id again is a no-op and reapplies nothing.
		if (GetDeviceId() == deviceId)
		{
			return false;
		}

		StreamRedirectionRepository.SetDeviceId(Id, deviceId);
		ApplyStreamModeRedirection();

		return true;
	}

	/// <inheritdoc/>
	public void ApplyStreamModeRedirection()
	{
		var deviceId = GetDeviceId();

		// A missing or inactive device routes to an empty id instead of the stored one, so a stale
		// id never reaches the engine.
		var targetDeviceIsValid = !string.IsNullOrEmpty(deviceId) && AudioDevicesInformationService.GetActiveAudioDevice(deviceId) != null;
		SetTargetDeviceId(targetDeviceIsValid ? deviceId : string.Empty);

		var isStreamingActive = StreamRedirectionRepository.IsEnabled(StreamRedirectionId.Streaming, DeviceRole.ChatCapture);
		var isMonitoringActive = StreamRedirectionRepository.IsEnabled(StreamRedirectionId.Monitoring, DeviceRole.ChatCapture);

		// While streaming or monitoring carries voice, the chat capture keep-alive is cleared.
		if (isStreamingActive || isMonitoringActive)
		{
			RedirectionEngine.SetKeepAliveDeviceId(RedirectionId.Mic, null);
			return;
		}

		// Otherwise the first active capture device with voice activity detection for the Voice
		// role keeps chat capture alive, or an empty id when none is active.
		var vadDeviceId = GetVadDeviceId(DeviceRole.ChatCapture, DeviceDataFlow.Capture);
		var targetVadDeviceIsValid = !string.IsNullOrEmpty(vadDeviceId) && AudioDevicesInformationService.GetActiveAudioDevice(vadDeviceId) != null;
		RedirectionEngine.SetKeepAliveDeviceId(RedirectionId.Mic, targetVadDeviceIsValid ? vadDeviceId : string.Empty);
	}

	/// <inheritdoc/>
	public bool TrySetEnabled(DeviceRole role, bool isEnabled)
	{
		// Force-enabled redirections such as Mic cannot be toggled at all.
		if (ForceEnabled)
		{
			throw new ArgumentOutOfRangeException($"Unsupported redirection {Id} to set isEnabled property");
		}

		if (role == DeviceRole.None)
		{
			throw new ArgumentOutOfRangeException(nameof(role), role, $"Unsupported role {role} to set isEnabled property");
		}

		// Only a real change is persisted and reapplied; the return value tells the caller whether
		// analytics should be sent.
		if (isEnabled != IsEnabled(role))
		{
			StreamRedirectionRepository.SetIsEnabled(Id, role, isEnabled);
			ApplyStreamModeRedirection();

			return true;
		}

		return false;
	}

	/// <summary>
	/// Send to the analytics service the new device id chosen.
	/// </summary>
	public void SendDeviceIdAnalytics()
	{
		// The previous name is kept so the analytics event carries both old and new values; an
		// inactive or unset device reports an empty name.
		var oldFriendlyName = TargetFriendlyName;
		var newDeviceId = StreamRedirectionRepository.GetDeviceId(Id);
		TargetFriendlyName = string.Empty;
		if (!string.IsNullOrEmpty(newDeviceId))
		{
			var targetDeviceInformation = AudioDevicesInformationService.GetActiveAudioDevice(newDeviceId);
			if (targetDeviceInformation is not null)
			{
				TargetFriendlyName = targetDeviceInformation.FriendlyName;
			}
		}

		_analyticsService.Track(AnalyticsEvent.CreateSettingsChangeEvent(_deviceAnalyticId, oldFriendlyName, TargetFriendlyName));
	}

	/// <summary>
	/// Send to the analytics service the new isEnabled chosen.
	/// </summary>
	/// <param name="role">The role.</param>
	/// <param name="isEnabled">Determines whether enabled.</param>
	public void SendIsEnabledChangedAnalytics(DeviceRole role, bool isEnabled)
	{
		// Use an id that can distinguish Stream Redirection role
		var id = $"{Id}.{role}.isEnabled";

		// using !isEnabled as the old setting is the inverse of what was chosen
		_analyticsService.Track(AnalyticsEvent.CreateSettingsChangeEvent(id, (!isEnabled).ToString(), isEnabled.ToString()));
	}

	/// <summary>
	/// Gets the enabled status of each supported role.
	/// </summary>
	/// <returns> Stream redirections status for each supported role. </returns>
	protected virtual IEnumerable<StreamRedirectionStatus> GetStatus()
	{
		// Lazily evaluated, so each enumeration reads the repository again.
		return _validRoles.Select(role => new StreamRedirectionStatus(role, StreamRedirectionRepository.IsEnabled(Id, role)));
	}

	/// <summary>
	/// Determines whether the redirection is running for the given device.
	/// </summary>
	/// <param name="deviceId">The device identifier.</param>
	/// <returns><c>true</c> if running.</returns>
	protected abstract bool IsRunning(string deviceId);

	/// <inheritdoc/>
    public QuaraTix.Models.Redirection.StreamRedirection GetStreamRedirectionModel()
	{
		var deviceId = GetDeviceId();
		return new()
		{
			StreamRedirectionId = Id,
			DeviceId = deviceId,
			Status = GetStatus(),
			IsRunning = IsRunning(deviceId),
		};
	}

	private bool IsEnabled(DeviceRole role)
	{
		ValidateRole(role);

		return StreamRedirectionRepository.IsEnabled(Id, role);
	}

	private string GetVadDeviceId(DeviceRole role, DeviceDataFlow dataFlow)
	{
		var list = AudioDevicesInformationService.GetAudioDevices(dataFlow, State.Active, onlySteelSeriesVad: true).FindAll(vad => vad.Role == role);
		// When several devices match, the first one listed wins.
		return list.Count > 0 ? list[0].ID : string.Empty;
	}

	private static void ValidateRole(DeviceRole role)
	{
		if (_validRoles.Contains(role) == false)
		{
			throw new ArgumentOutOfRangeException(nameof(role), role, $"invalid role ({role})");
		}
	}

	/// <summary>Validates the device identifier.</summary>
	/// <param name="deviceId">The device identifier.</param>
	/// <exception cref="System.ArgumentException">Can't be empty - deviceId</exception>
    protected static void ValidateDeviceId(string deviceId)
	{
		// Only the empty string is rejected here; null is not caught.
		switch(deviceId)
		{
			case "":
				throw new ArgumentException("Can't be empty", nameof(deviceId));
		}
	}
}
