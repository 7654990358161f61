using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.RedirectionError;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.Mode;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.Redirections.RedirectionEngines;
using WindowsAudio.StandIns;

namespace QuaraTix.Tests;

public sealed class RedirectionsTests : IDisposable
{
    private const string Speakers = GGStandIns.Speakers, Microphone = GGStandIns.Microphone;
    /// <summary>
    /// The field is reassigned by tests that rebuild the host, so Dispose always disposes whichever
    /// host is current.
    /// </summary>
    private EngineServices _host = new();

    [Fact]
    public void A_classic_redirection_takes_only_an_active_physical_device_of_its_flow_and_runs_once_started()
    {
        _host.Dispose();
        _host = new EngineServices(replace: services => LibraryRedirections(services, Enum.GetValues<RedirectionId>()));
        var classic = _host.Get<IClassicRedirectionService>();
        var changes = new List<string>();
        classic.DeviceChanged += (_, e) => changes.Add($"{e.Id} {e.NewDeviceId}");

        classic.SetDeviceId(RedirectionId.Game, Speakers);
        var runningBeforeStart = classic.IsRunning(RedirectionId.Game);
        _host.Get<IRedirectionService>().Start();

        Assert.Equal(Speakers, _host.Get<IAudioStreamProcessingInteropService>().GetOutputDevice(RedirectionId.Game));
        Assert.False(runningBeforeStart);
        Assert.True(classic.IsRunning(RedirectionId.Game));
        // Exactly one change is raised, for the single accepted SetDeviceId; the two refused calls
        // below raise none.
        Assert.Equal([$"Game {Speakers}"], changes);
        Assert.NotEmpty(_host.SentData("SONAR_EVENT_REDIRECTION_STATUS_UPDATE"));
        // The device with the Media role is refused for Game, and so is the capture microphone,
        // each with ArgumentException.
        Assert.Throws<ArgumentException>(() => classic.SetDeviceId(RedirectionId.Game, Vad(DeviceRole.Media)));
        Assert.Throws<ArgumentException>(() => classic.SetDeviceId(RedirectionId.Game, Microphone));
    }

    [Fact]
    public void Stream_monitoring_is_locked_while_it_has_no_device_of_its_own_and_plays_the_stream_on_its_device_once_enabled()
    {
        var streams = _host.Get<IStreamRedirectionService>();
        var monitoring = Vad(DeviceRole.Media);
        _host.Get<IModeService>().ModeId = ModeId.Stream;
        streams.SetDeviceId(StreamRedirectionId.Streaming, Speakers);
        // Monitoring is locked while it has no device of its own, even though Streaming already
        // has one.
        var lockedWithoutDevice = streams.IsStreamMonitoringLocked;

        streams.SetDeviceId(StreamRedirectionId.Monitoring, monitoring);
        streams.UpdateStreamMonitoring(true);
        var played = SpinWait.SpinUntil(() => ((MMDeviceStandIn)_host.Get<IMMDeviceEnumerator>().GetDevice(monitoring)).FramesRendered > 0, TimeSpan.FromSeconds(5));
        var storedEnabled = _host.Get<IKeyValueService>().GetSetting("STREAM_MODE_IS_STREAM_MONITORING_ENABLED").Value;
        // Giving Monitoring the same device as Streaming locks it again and turns monitoring off.
        streams.SetDeviceId(StreamRedirectionId.Monitoring, Speakers);

        Assert.True(lockedWithoutDevice);
        Assert.True(played);
        Assert.Equal("True", storedEnabled);
        Assert.True(streams.IsStreamMonitoringLocked);
        Assert.False(streams.IsStreamMonitoringEnabled);
        // Lock updates are sent in the order locked, unlocked, locked again.
        Assert.Equal([true, false, true], _host.SentData("SONAR_EVENT_STREAM_MONITORING_LOCK_STATUS_UPDATE").Select(d => (bool)d!));
    }

    [Fact]
    public void A_classic_redirection_lost_with_its_device_is_restarted_up_to_five_times()
    {
        // The counts are updated under a lock because enabling may run off the test thread.
        var attempts = new Dictionary<RedirectionId, int>();
        var failed = new Dictionary<RedirectionId, EventHandler<RoutingErrorEventArgs>>();
        // Each stub throws on enable until it has been tried more than failures times, and
        // disabling always succeeds; with failures = 2, the third enable succeeds, and with
        // int.MaxValue, enabling never succeeds.
        IRedirection Failing(RedirectionId id, int failures)
        {
            var enabled = false;
            return Stub<IRedirection>.With(
                ("get_Id", _ => id),
                ("get_IsEnabled", _ => enabled),
                ("set_IsEnabled", args =>
                {
                    if (!(bool)args[0]!) return enabled = false;
                    lock (attempts) attempts[id] = attempts.GetValueOrDefault(id) + 1;
                    return attempts[id] > failures ? enabled = true : throw new InvalidOperationException("device invalidated");
                }),
                ("add_RedirectionFailed", args => failed[id] = (EventHandler<RoutingErrorEventArgs>)args[0]!));
        }

        _host.Dispose();
        _host = new EngineServices(replace: services =>
        {
            LibraryRedirections(services, RedirectionId.Game, RedirectionId.Mic, RedirectionId.MicPlayer, RedirectionId.MicCopy, RedirectionId.Media);
            services.AddSingleton(Failing(RedirectionId.Chat, 2)).AddSingleton(Failing(RedirectionId.Aux, int.MaxValue));
        });
        _ = _host.Get<IClassicRedirectionService>();
        _host.Get<IClassicRedirectionErrorService>().Register();

        foreach (var id in new[] { RedirectionId.Chat, RedirectionId.Aux })
        {
            // Each redirection reports a lost device, which is what should trigger restarts.
            failed[id](null, new RoutingErrorEventArgs(id, (int)RoutingError.AUDCLNT_E_DEVICE_INVALIDATED, "device invalidated"));
        }

        // Aux stops at five attempts and Chat at three, where its third enable succeeds.
        Assert.True(SpinWait.SpinUntil(() => { lock (attempts) return attempts.GetValueOrDefault(RedirectionId.Aux) == 5 && attempts.GetValueOrDefault(RedirectionId.Chat) == 3; }, TimeSpan.FromSeconds(10)));
        // The pause lets any extra attempt happen, so the exact counts below show that the retries
        // stopped.
        Thread.Sleep(300);
        Assert.Equal((3, 5), (attempts[RedirectionId.Chat], attempts[RedirectionId.Aux]));
        Assert.True(_host.Get<IClassicRedirectionService>().IsEnabled(RedirectionId.Chat));
    }

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Only library redirections, whose devices the stream processing stand-in shows (the start
    /// makes Game, Media and Aux APO redirections).
    /// </summary>
    private static void LibraryRedirections(IServiceCollection services, params RedirectionId[] ids)
    {
        services.RemoveAll<IRedirection>();
        foreach (var id in ids)
        {
            services.AddSingleton<IRedirection>(provider => new LibraryRedirection(id, true, provider.GetRequiredService<IAudioStreamProcessingInteropService>()));
        }
    }

    /// <summary>
    /// Takes the first device with the given role from the full list, whatever its state; it throws
    /// if no device has that role.
    /// </summary>
    private string Vad(DeviceRole role) => _host.Get<IAudioDevicesInteropService>().GetAudioDeviceList(State.All).First(d => d.Role == role).ID;
}
