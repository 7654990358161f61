/*
 * Tests the audio device services on EngineServices. The information and status tests use the base
 * device list. The session and routing tests use PlayingEngine, which replaces
 * IAudioDevicesInteropService with PlayingDevices: a device list that also keeps the sessions
 * opened and closed in a test and raises the session events for them. Results are read from the
 * services themselves, from the routing repository and key values, and from engine.SentData, which
 * lists the data of every event of a given name sent to the front end.
 */
using System.Collections.Concurrent;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceRouting;
using QuaraTix.Models.Events.AudioSessions;
using QuaraTix.Services.AudioDeviceRouting;
using QuaraTix.Services.AudioDeviceRouting.Repository;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.AudioDeviceStatus;
using QuaraTix.Services.AudioSessions;
using QuaraTix.Services.Engine;
using QuaraTix.Services.KeyValues;
using Microsoft.Extensions.DependencyInjection;
using WindowsAudio.StandIns;

namespace QuaraTix.Tests;

/// <summary>
/// AudioDevicesInformation, AudioDeviceStatus, AudioSessions and AudioDeviceRouting, on the audio
/// device stand-in with applications playing on it.
/// </summary>
public class AudioDeviceServicesTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    private const string Speakers = GGStandIns.Speakers, Microphone = GGStandIns.Microphone;
    private const string GameVad = "{0.0.0.00000000}.{vad-game}", MicVad = "{0.0.1.00000000}.{vad-mic}";

    [Fact]
    public void GetAudioDevices_filters_by_flow_state_and_virtual_devices_and_flags_firmware_updates()
    {
        using var engine = new EngineServices(gg);
        // The cache is updated before listing. The firmware flags below are read after it.
        engine.Get<IEngineCommunicationService>().UpdateCache();
        var information = engine.Get<IAudioDevicesInformationService>();
        // With the game VAD disabled, the active render listing of VADs leaves it out, and
        // GetActiveAudioDevice returns null for it.
        engine.Get<IAudioDevicesInteropService>().SetDeviceState(GameVad, false);

        // Only the three remaining render VADs are listed, in this order.
        Assert.Equal(["Chat (virtual)", "Media (virtual)", "Aux (virtual)"], information.GetAudioDevices(DeviceDataFlow.Render, State.Active, onlySteelSeriesVad: true).Select(d => d.FriendlyName));
        // Removing the VADs leaves the speakers and then the microphone.
        Assert.Equal([Speakers, Microphone], information.GetAudioDevices(removeSteelSeriesVad: true).Select(d => d.ID));
        Assert.True(information.GetAudioDevice(Microphone).FWUpdateRequired);
        Assert.False(information.GetAudioDevice(Speakers).FWUpdateRequired);
        Assert.Null(information.GetActiveAudioDevice(GameVad));
        // Asking for VADs only and for no VADs at once throws ArgumentException.
        Assert.Throws<ArgumentException>(() => information.GetAudioDevices(onlySteelSeriesVad: true, removeSteelSeriesVad: true));
    }

    [Fact]
    public void Device_state_and_default_changes_reach_the_front_end_while_registered()
    {
        using var engine = new EngineServices();
        var devices = engine.Get<IAudioDevicesInteropService>();
        var status = engine.Get<IAudioDeviceStatusService>();
        // Only changes between Register and Unregister are sent. The device is disabled and made
        // default while registered, so one state update ("disabled") and one default update are
        // expected. Re-enabling after Unregister adds nothing.
        status.Register();

        devices.SetDeviceState(GameVad, false);
        devices.SetAudioDeviceAsDefault(GameVad, DeviceDefaultRoles.Multimedia);
        status.Unregister();
        devices.SetDeviceState(GameVad, true);

        Assert.Equal([GameVad], engine.SentData("SONAR_EVENT_DEVICE_STATUS_UPDATE").Select(d => (string)d!["id"]!));
        Assert.Equal("disabled", (string)engine.SentData("SONAR_EVENT_DEVICE_STATUS_UPDATE")[0]!["state"]!);
        Assert.Equal([GameVad], engine.SentData("SONAR_EVENT_DEVICE_DEFAULT_UPDATE").Select(d => (string)d!["id"]!));
    }

    [Fact]
    public void Register_replays_the_open_sessions_and_an_application_moving_closes_it_on_its_other_device_of_the_same_flow()
    {
        // game.exe has active sessions on the speakers and the microphone, while idle.exe has an
        // inactive one on the speakers.
        using var engine = PlayingEngine(out var devices);
        devices.Open(Speakers, Session(7, "game.exe"));
        devices.Open(Microphone, Session(7, "game.exe"));
        devices.Open(Speakers, Session(8, "idle.exe") with { State = AudioSessionState.Inactive });
        var sessions = engine.Get<IAudioSessionService>();
        var opened = new ConcurrentQueue<string>();
        var closed = new ConcurrentQueue<string>();
        sessions.SessionOpened += (_, e) => opened.Enqueue($"{e.AudioSession.ProcessName}@{e.DeviceId}");
        sessions.SessionClosed += (_, e) => closed.Enqueue($"{e.AudioSession.ProcessName}@{e.DeviceId}");

        // Register replays the open active sessions, so game.exe is reported on both devices and
        // idle.exe, being inactive, is not.
        sessions.Register();
        // The game VAD is a render device like the speakers. Opening game.exe there closes its
        // speakers session and leaves its microphone session, which is in the capture flow.
        devices.Open(GameVad, Session(7, "game.exe"));

        EngineServices.WaitUntil(() => closed.Count == 1);
        // The short pause lets any further close event arrive before the exact lists are checked.
        Thread.Sleep(100);
        Assert.Equal([$"game.exe@{Speakers}", $"game.exe@{Microphone}", $"game.exe@{GameVad}"], opened);
        Assert.Equal([$"game.exe@{Speakers}"], closed);
    }

    [Fact]
    public void Session_listings_refuse_contradicting_filters_and_mark_processes_with_a_routing_error()
    {
        using var engine = PlayingEngine(out var devices);
        devices.Open(Speakers, Session(7, "game.exe"));
        var sessions = engine.Get<IAudioSessionService>();
        // Process 7 is marked with a routing error before the listing is taken.
        engine.Get<IAudioDeviceRoutingRepository>().StoreRoutingError(7);

        // Removing the VADs leaves the speakers and the microphone as keys. Only the speakers hold
        // a session.
        var listed = sessions.GetDevicesAudioSessions(onlySteelSeriesVAD: false, removeSteelSeriesVAD: true).ToDictionary(d => d.Key.ID, d => d.Value.ToList());

        Assert.Equal([Speakers, Microphone], listed.Keys);
        Assert.True(Assert.Single(listed[Speakers]).RoutingErrorDetected);
        // Process 7 plays only on the speakers.
        Assert.Equal([Speakers], sessions.GetProcessDeviceIds(7));
        Assert.Throws<ArgumentException>(() => sessions.GetDevicesAudioSessions(true, true));
    }

    [Fact]
    public void Routing_an_application_sets_its_endpoint_counts_the_manual_routing_and_tells_the_front_end()
    {
        using var engine = PlayingEngine(out var devices);
        devices.Open(Speakers, Session(7, "game.exe"));
        engine.Get<IAudioSessionService>().Register();
        var routing = engine.Get<IAudioDeviceRoutingService>();

        // Routing the capture flow to the game VAD does not change the render endpoint.
        routing.SetDefaultAudioEndpoint(7, DeviceDataFlow.Capture, GameVad);
        Assert.NotEqual(GameVad, routing.GetDefaultAudioEndpoint(7, DeviceDataFlow.Render));
        routing.SetDefaultAudioEndpoint(7, DeviceDataFlow.Render, GameVad);
        // Closing on the speakers and opening on the game VAD acts out the session actually
        // moving.
        devices.Close(Speakers, 7);
        devices.Open(GameVad, Session(7, "game.exe"));

        Assert.Equal(GameVad, routing.GetDefaultAudioEndpoint(7, DeviceDataFlow.Render));
        var usage = engine.Get<IAudioDeviceRoutingRepository>().Usages[nameof(DeviceRole.Game)];
        // After the render routing away from the speakers, a non-VAD device, the Game role counts
        // one app routing and one routing from no VAD.
        Assert.Equal((1, 1), (usage.AppsRoutingCount, usage.FromNoVadCount));
        // Two routing-data events are expected, one for the device the session left and one for
        // the device it joined. They arrive in no fixed order, so they are sorted before
        // comparing.
        EngineServices.WaitUntil(() => engine.SentData("SONAR_EVENT_ROUTING_DATA").Count == 2);
        Assert.Equal([Speakers, GameVad], engine.SentData("SONAR_EVENT_ROUTING_DATA").Select(d => (string)d!["deviceId"]!).Order());
        // The session moved, so after this pause no routing error is stored. The pause leaves time
        // for the check that the next test sees set the error.
        Thread.Sleep(600);
        Assert.False(engine.Get<IAudioDeviceRoutingRepository>().HasRoutingError(7));
    }

    [Fact]
    public void An_application_whose_session_does_not_move_is_marked_with_a_routing_error()
    {
        using var engine = PlayingEngine(out var devices);
        devices.Open(Speakers, Session(7, "game.exe"));
        engine.Get<IAudioSessionService>().Register();

        // The session stays on the speakers, so process 7 is marked with a routing error and a
        // routing-data event flags its session.
        engine.Get<IAudioDeviceRoutingService>().SetDefaultAudioEndpoint(7, DeviceDataFlow.Render, GameVad);

        EngineServices.WaitUntil(() => engine.Get<IAudioDeviceRoutingRepository>().HasRoutingError(7));
        EngineServices.WaitUntil(() => engine.SentData("SONAR_EVENT_ROUTING_DATA").Any(d => (bool)d!["audioSessions"]![0]!["routingErrorDetected"]!));
    }

    [Fact]
    public void Sessions_reach_the_front_end_and_the_application_list_except_excluded_processes()
    {
        using var engine = PlayingEngine(out var devices);
        // Both lists are JSON arrays of process names. The excluded name and the error-prone name
        // are matched here in a different letter case.
        engine.Get<IKeyValueService>().Update("AUDIO_PROCESS_EXCLUSION_LIST", """["Discord.exe"]""");
        engine.Get<IKeyValueService>().Update("AUDIO_PROCESS_ROUTING_ERROR_PRONE_LIST", """["game.exe"]""");
        engine.Get<IAudioSessionService>().Register();
        // The routing service is created here, before the sessions below open.
        engine.Get<IAudioDeviceRoutingService>();

        // "GAME.EXE" matches the lower-case error-prone entry, and "discord.exe" matches the
        // exclusion entry, so names are matched without regard to case.
        devices.Open(Speakers, Session(7, "GAME.EXE"));
        devices.Open(Speakers, Session(8, "discord.exe"));
        devices.Open(Speakers, Session(9, "sounds") with { IsSystemSound = true });
        // The listing is taken before process 7 closes.
        var applications = engine.Get<IAudioDeviceRoutingService>().GetDevicesApplications().Single(d => d.DeviceId == Speakers).AudioSessions;
        devices.Close(Speakers, 7);

        // The excluded process is missing from the application list. The system sound is listed
        // and is not marked error-prone.
        Assert.Equal([("GAME.EXE", true), ("sounds", false)], applications.Select(s => (s.ProcessName, s.IsRoutingErrorProne)));

        // Of the three sessions opened, only GAME.EXE produces an opened event for the front end,
        // and its close produces the single closed event.
        var opened = Assert.Single(engine.SentData("SONAR_EVENT_AUDIO_SESSION_OPENED_DATA"))!;
        Assert.Equal(Speakers, (string)opened["deviceId"]!);
        Assert.True((bool)opened["audioSessions"]![0]!["isRoutingErrorProne"]!);
        Assert.Single(engine.SentData("SONAR_EVENT_AUDIO_SESSION_CLOSED_DATA"));
    }

    private static EngineServices PlayingEngine(out PlayingDevices devices)
    {
        var playing = devices = new PlayingDevices();
        // The out parameter hands the test the same instance that the container uses, so sessions
        // opened on it reach the services.
        return new EngineServices(replace: services => services.AddSingleton<IAudioDevicesInteropService>(playing));
    }

    private static AudioSession Session(int processId, string processName) =>
        new($"session-{processId}", processName, processId, false, AudioSessionState.Active, processName, false, false);

    /// <summary>
    /// The audio device stand-in with applications playing on it: the sessions opened and closed
    /// here are listed and raise the session events.
    /// </summary>
    private sealed class PlayingDevices : AudioDevicesStandIn, IAudioDevicesInteropService
    {
        /// <summary>
        /// Maps device id to process id to session, so a process has at most one session per device
        /// and opening it again replaces the stored one.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<int, AudioSession>> _sessions = new();

        /// <summary>
        /// The class lists IAudioDevicesInteropService again, so these new events and GetSessions,
        /// not the base members, implement the interface, and services resolved through it
        /// subscribe here.
        /// </summary>
        public new event EventHandler<AudioSessionEventArgs>? SessionOpen;
        public new event EventHandler<AudioSessionEventArgs>? SessionClose;

        public new IEnumerable<AudioSession> GetSessions(string deviceId) =>
            _sessions.GetOrAdd(deviceId, _ => new()).Values.Select(s => s with { }).ToList();

        public void Open(string deviceId, AudioSession session)
        {
            _sessions.GetOrAdd(deviceId, _ => new())[session.ProcessId] = session;
            SessionOpen?.Invoke(this, new AudioSessionEventArgs(deviceId, session with { }));
        }

        public void Close(string deviceId, int processId)
        {
            // The device must have had a session opened on it, or the indexer throws. The process
            // must have a session there, or the null-forgiving copy below throws.
            _sessions[deviceId].TryRemove(processId, out var session);
            // The closed event reports the removed session with its state set to Expired.
            SessionClose?.Invoke(this, new AudioSessionEventArgs(deviceId, session! with { State = AudioSessionState.Expired }));
        }
    }
}
