/*
 * Tests the engine's device services resolved from an EngineServices host, built over the shared
 * GGStandIns fixture with ggSocketDouble on. With ggSocketDouble on, tests can read data sent to
 * the front end and push or wait for GG socket events. xUnit makes a new class instance per test,
 * so each test gets its own host, disposed by Dispose. UseEligibleHeadset swaps that host for one
 * whose IGGQuicksetService lists a headset. Devices, GGSocket, Vad and DefaultRole always read
 * through the current host, so they follow the swap.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.WindowsAPI;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Quickset.GG.Shared;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Features;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.Mode;
using QuaraTix.Services.PowerMonitoring;
using QuaraTix.Services.Quickset;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.SnoozableAlert;
using QuaraTix.Services.SonarDevices;
using QuaraTix.Services.SonarDevices.ConfigurationValidator;
using QuaraTix.Services.SonarStatus;
using QuaraTix.Services.SteelseriesDevice;
using QuaraTix.Services.Volume;
using static QuaraTix.Models.AudioSettings.DeviceDefaultRoles;

namespace QuaraTix.Tests;

/// <summary>
/// The services over the audio devices: the engine's virtual devices, volumes, status, power and
/// the headset features.
/// </summary>
public sealed class DevicesTests(GGStandIns gg) : IClassFixture<GGStandIns>, IDisposable
{
    /// <summary>
    /// Endpoint IDs from GGStandIns, used below as redirection targets and as the headset's render
    /// and capture endpoints.
    /// </summary>
    private const string Speakers = GGStandIns.Speakers, Microphone = GGStandIns.Microphone;
    /// <summary>
    /// Not readonly, because UseEligibleHeadset disposes this host and replaces it.
    /// </summary>
    private EngineServices _host = new(gg, ggSocketDouble: true);

    [Fact]
    public void A_virtual_device_passes_its_validator_only_while_it_is_the_default_of_its_roles()
    {
        var validators = _host.Get<IConfigurationValidatorFactory>();
        // Picks the device of a role among all devices of a flow, in any state, and asks the
        // factory for a new validator for it on each call.
        bool IsValid(DeviceRole role, DeviceDataFlow flow) => validators.Create(Devices.GetAudioDeviceList(State.All, flow).Single(d => d.Role == role)).IsValid();
        Assert.False(IsValid(DeviceRole.Game, DeviceDataFlow.Render));
        Assert.False(IsValid(DeviceRole.ChatCapture, DeviceDataFlow.Capture));

        // Game takes Console, ChatRender takes Multimedia and ChatCapture takes all three roles;
        // after this, all three devices validate.
        Devices.SetAudioDeviceAsDefault(Vad(DeviceRole.Game), DeviceDefaultRoles.Console);
        Devices.SetAudioDeviceAsDefault(Vad(DeviceRole.ChatRender), Multimedia);
        foreach (var role in new[] { DeviceDefaultRoles.Console, Multimedia, Communications })
        {
            Devices.SetAudioDeviceAsDefault(Vad(DeviceRole.ChatCapture), role);
        }

        Assert.True(IsValid(DeviceRole.Game, DeviceDataFlow.Render));
        Assert.True(IsValid(DeviceRole.ChatRender, DeviceDataFlow.Render));
        Assert.True(IsValid(DeviceRole.ChatCapture, DeviceDataFlow.Capture));
        // Moving only Communications to the Microphone endpoint is enough to make ChatCapture fail
        // again.
        Devices.SetAudioDeviceAsDefault(Microphone, Communications);
        Assert.False(IsValid(DeviceRole.ChatCapture, DeviceDataFlow.Capture));
    }

    [Fact]
    public void Set_up_enables_the_main_devices_keeps_side_devices_as_set_makes_the_defaults_and_stores_a_side_device_switched_on()
    {
        var sonarDevices = _host.Get<ISonarDeviceService>();
        // Game starts disabled so that the test can see the set-up enable it again.
        Devices.SetDeviceState(Vad(DeviceRole.Game), false);

        // Waits for the two disable events, one for Aux and one for ChatCapture; the handler must
        // be attached before SetupClassicDevices runs.
        using var sideDevicesDisabled = new CountdownEvent(2);
        Devices.DeviceStateEvent += (_, e) =>
        {
            if (e.State == State.Disabled && (e.DeviceID == Vad(DeviceRole.Aux) || e.DeviceID == Vad(DeviceRole.ChatCapture))) sideDevicesDisabled.Signal();
        };

        sonarDevices.SetupClassicDevices();
        // Disabling is not awaited by the service.
        Assert.True(sideDevicesDisabled.Wait(TimeSpan.FromSeconds(5)));
        // Register comes before Aux is switched on, because the test expects that switch to be
        // stored as IS_AUX_ENABLED = True.
        sonarDevices.Register();
        Devices.SetDeviceState(Vad(DeviceRole.Aux), true);

        Assert.Equal(State.Active, Devices.GetAudioDevice(Vad(DeviceRole.Game)).State);
        // After set-up, Game holds Console, Media holds Multimedia and ChatRender holds
        // Communications.
        Assert.Equal((DeviceDefaultRoles.Console, Multimedia, Communications), (DefaultRole(DeviceRole.Game), DefaultRole(DeviceRole.Media), DefaultRole(DeviceRole.ChatRender)));
        Assert.Equal("True", _host.Get<IKeyValueService>().GetSetting("IS_AUX_ENABLED").Value);
    }

    [Fact]
    public void The_classic_master_volume_scales_each_main_device_by_its_share_and_a_device_raised_elsewhere_raises_it()
    {
        var volumes = _host.Get<ISonarDeviceVolumeService>();
        // Game at 0.4 under a 0.8 master is a share of 0.5. Lowering the master to 0.4 gives Game
        // 0.4 × 0.5 = 0.2, while Media, never set, follows the master to 0.4.
        volumes.SetClassicMasterVolume(0.8f);
        volumes.SetClassicVolume(DeviceRole.Game, 0.4f);

        volumes.SetClassicMasterVolume(0.4f);
        var game = Devices.GetAudioDevice(Vad(DeviceRole.Game));
        Assert.Equal(0.2f, Devices.GetDeviceVolume(game), 3);
        Assert.Equal(0.4f, Devices.GetDeviceVolume(Devices.GetAudioDevice(Vad(DeviceRole.Media))), 3);

        // Raising Game directly to 0.9, above the 0.4 master, lifts the master to 0.9 and sends
        // SONAR_EVENT_VOLUME_DATA.
        Devices.SetDeviceVolume(game, 0.9f);
        Assert.Equal(0.9f, volumes.ClassicMasterVolume, 3);
        Assert.NotEmpty(_host.SentData("SONAR_EVENT_VOLUME_DATA"));
        // Once the mode is Stream, setting a classic volume throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => { _host.Get<IModeService>().ModeId = ModeId.Stream; volumes.SetClassicVolume(DeviceRole.Game, 0.5f); });
    }

    [Fact]
    public void A_redirection_device_volume_is_set_clamped_and_its_changes_reach_the_front_end()
    {
        // Pointing the Game redirection at Speakers makes Speakers a device that IVolumeService
        // accepts; Microphone is not targeted, so it is refused with ArgumentException.
        _host.Get<IClassicRedirectionService>().SetDeviceId(RedirectionId.Game, Speakers);
        var volume = _host.Get<IVolumeService>();

        // 1.5 is clamped, and the clamped value 1 is what SetDeviceVolume returns.
        Assert.Equal(1f, volume.SetDeviceVolume(Speakers, 1.5f));
        volume.SetDeviceVolume(Speakers, 0.25f);

        Assert.Equal(0.25f, Assert.Single(volume.GetDeviceVolumes(), v => v.DeviceId == Speakers).Volume);
        // The payload of the last volumes update is a list; its first entry must carry the 0.25
        // just set.
        Assert.Equal(0.25f, (float)_host.SentData("SONAR_EVENT_DEVICE_VOLUMES_UPDATE").Last()![0]!["volume"]!);
        Assert.Throws<ArgumentException>(() => volume.SetDeviceVolume(Microphone, 0.5f));
    }

    [Fact]
    public void The_status_goes_to_GG_and_again_when_the_mode_changes()
    {
        var status = _host.Get<IStatusService>();
        status.IsEnabled = true;
        // With Game and ChatRender holding their defaults, the status is expected to report the
        // endpoints as configured.
        Devices.SetAudioDeviceAsDefault(Vad(DeviceRole.Game), DeviceDefaultRoles.Console);
        Devices.SetAudioDeviceAsDefault(Vad(DeviceRole.ChatRender), Multimedia);

        status.SendStatus();
        // WaitFor gives the payload of the status that SendStatus sent. StartEventMonitoring comes
        // after it, so the mode change below triggers another status.
        var sent = GGSocket.WaitFor("EVENT_SONAR_STATUS")!;
        status.StartEventMonitoring();
        _host.Get<IModeService>().ModeId = ModeId.Stream;

        Assert.Equal((true, false, "classic", true), ((bool)sent["isEnabled"]!, (bool)sent["isOnboardingDone"]!, (string?)sent["mode"], (bool)sent["areEndpointsConfigured"]!));
        Assert.Equal("console", (string?)sent["devices"]!.Single(d => (string?)d["id"] == Vad(DeviceRole.Game))["defaultRole"]);
        // Status messages are waited for again and again until one reports stream, or until 5
        // seconds pass.
        Assert.True(SpinWait.SpinUntil(() => (string?)GGSocket.WaitFor("EVENT_SONAR_STATUS")!["mode"] == "stream", TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void Power_notifications_become_suspend_and_resume_events()
    {
        PowrProf.DeviceNotifyCallbackRoutine? callback = null;
        // The stub keeps the callback passed inside the second argument of
        // PowerRegisterSuspendResumeNotification and answers 0.
        var power = new PowerMonitoringService(Stub<IPowrProfService>.With(("PowerRegisterSuspendResumeNotification", args =>
        {
            callback = ((PowrProf.DeviceNotifySubscribeParameters)args[1]!).Callback;
            return 0u;
        })));
        var events = new List<string>();
        power.SuspendEvent += (_, _) => events.Add("suspend");
        power.ResumeEvent += (_, _) => events.Add("resume");

        // Four notification types are fed in turn. Only one suspend and one resume are expected,
        // so two of these types raise no event.
        foreach (var type in new[] { 4, 7, 18, 10 })
        {
            callback!(0, type, 0);
        }

        Assert.Equal(["suspend", "resume"], events);
    }

    [Fact]
    public void The_first_eligible_headset_is_the_one_with_both_endpoints_known_to_the_engine()
    {
        // Swaps the host so that GG lists the headset and the metadata ties Speakers and
        // Microphone to it.
        UseEligibleHeadset();
        var devices = _host.Get<ISteelseriesDeviceService>();

        // The device named other is listed first, but the metadata gives it only one endpoint, so
        // the headset is chosen.
        var first = devices.GetFirstEligibleDevice();

        Assert.Equal((GGStandIns.Headset, Speakers, Microphone), (first?.Name, first?.RenderId, first?.CaptureId));
        Assert.Null(devices.GetEligibleDevice("unknown"));
    }

    [Fact]
    public void Targeting_a_headset_by_name_points_the_redirections_of_the_current_mode_at_its_endpoints()
    {
        UseEligibleHeadset();
        var target = _host.Get<ISteelSeriesRedirectionService>();
        var classic = _host.Get<IClassicRedirectionService>();

        // An unknown name is refused. In Classic mode the headset points Game and Aux at Speakers
        // and Mic at Microphone.
        Assert.False(target.TrySetTargetDevice("unknown", DeviceDataFlow.All));
        Assert.True(target.TrySetTargetDevice(GGStandIns.Headset, DeviceDataFlow.All));
        var classicTargets = (classic.GetDeviceId(RedirectionId.Game), classic.GetDeviceId(RedirectionId.Aux), classic.GetDeviceId(RedirectionId.Mic));
        // In Stream mode, targeting only Capture sets Mic to Microphone and leaves Monitoring as
        // an empty ID.
        _host.Get<IModeService>().ModeId = ModeId.Stream;
        target.TrySetTargetDevice(GGStandIns.Headset, DeviceDataFlow.Capture);

        Assert.Equal((Speakers, Speakers, Microphone), classicTargets);
        var streams = _host.Get<IStreamRedirectionService>();
        Assert.Equal((Microphone, ""), (streams.GetDeviceId(StreamRedirectionId.Mic), streams.GetDeviceId(StreamRedirectionId.Monitoring)));
    }

    [Fact]
    public void The_target_device_alert_suggests_the_headset_while_a_redirection_goes_elsewhere_until_snoozed_on_GG()
    {
        UseEligibleHeadset();
        _host.Get<IClassicRedirectionService>().SetDeviceId(RedirectionId.Game, Speakers);
        var alerts = _host.Get<ISnoozableAlertService>();

        // Read before snoozing, the alert shows and names the headset. After
        // SnoozeTargetDeviceAlert, a fresh read does not show it.
        var alert = alerts.GetTargetDeviceSnoozableAlert();
        alerts.SnoozeTargetDeviceAlert();

        Assert.True(alert.ShouldShow);
        Assert.Equal(GGStandIns.Headset, alert.Device?.Name);
        Assert.False(alerts.GetTargetDeviceSnoozableAlert().ShouldShow);
    }

    [Fact]
    public void Headphone_out_is_on_in_stream_mode_while_the_monitoring_device_is_a_headset_that_supports_it()
    {
        var features = _host.Get<IFeatureService>();
        // The cache is updated first; HeadphoneOut is then judged in Stream mode with Monitoring
        // on Speakers.
        _host.Get<IEngineCommunicationService>().UpdateCache();

        _host.Get<IModeService>().ModeId = ModeId.Stream;
        _host.Get<IStreamRedirectionService>().SetDeviceId(StreamRedirectionId.Monitoring, Speakers);

        Assert.True(features.IsEnabled(Feature.HeadphoneOut));
        // Enabling HeadphoneOut is sent as a SONAR_EVENT_FEATURE_UPDATED message, and going back
        // to Classic turns the feature off.
        Assert.Contains(_host.SentData("SONAR_EVENT_FEATURE_UPDATED"), e => (string?)e!["id"] == "HeadphoneOut" && (bool)e["isEnabled"]!);
        _host.Get<IModeService>().ModeId = ModeId.Classic;
        Assert.False(features.IsEnabled(Feature.HeadphoneOut));
    }

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// GG lists the headset as eligible, and its endpoints reach the engine's metadata through GG.
    /// </summary>
    private void UseEligibleHeadset()
    {
        // The old host is disposed before its replacement is built.
        _host.Dispose();
        // The stub answers the EligibleDevices property getter with two devices, the headset
        // second.
        _host = new EngineServices(gg, services => services.AddSingleton(Stub<IGGQuicksetService>.With(
            ("get_EligibleDevices", _ => new[] { new EligibleDevice("1", "other"), new EligibleDevice("7", GGStandIns.Headset) }))), ggSocketDouble: true);
        // Resolved only for its side effect, before the metadata push below.
        _ = _host.Get<IEngineCommunicationService>();
        // Game's virtual device is tied to other, and both Speakers and Microphone are tied to the
        // headset name.
        GGSocket.Push("EVENT_MM_DEVICE_METADATA", new[]
        {
            new { device_id = Vad(DeviceRole.Game), deviceName = "other", supported_features = Array.Empty<string>() },
            new { device_id = Speakers, deviceName = GGStandIns.Headset, supported_features = Array.Empty<string>() },
            new { device_id = Microphone, deviceName = GGStandIns.Headset, supported_features = Array.Empty<string>() },
        });
    }

    private IAudioDevicesInteropService Devices => _host.Get<IAudioDevicesInteropService>();

    private GGSocketDouble GGSocket => _host.GGSocket!;

    /// <summary>
    /// Takes the first match among devices of every state and flow; the lookup goes through the
    /// current host on each call.
    /// </summary>
    private string Vad(DeviceRole role) => Devices.GetAudioDeviceList(State.All).First(d => d.Role == role).ID;

    private DeviceDefaultRoles DefaultRole(DeviceRole role) => Devices.GetAudioDevice(Vad(role)).DefaultRole;
}
