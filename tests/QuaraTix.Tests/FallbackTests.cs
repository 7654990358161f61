using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.Fallback;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.Redirections;

namespace QuaraTix.Tests;

/// <summary>
/// Fallback: the per-role lists of physical devices to fall back to, their settings, and the
/// fallback itself when the device in use goes away.
/// </summary>
public class FallbackTests : IDisposable
{
    private const string Speakers = GGStandIns.Speakers, Microphone = GGStandIns.Microphone;
    /// <summary>
    /// Every role but ChatCapture. ChatCapture is checked apart, as its list holds the capture
    /// device.
    /// </summary>
    private static readonly DeviceRole[] RenderRoles = [DeviceRole.Game, DeviceRole.Media, DeviceRole.ChatRender, DeviceRole.Aux];

    private readonly EngineServices _engine = new();
    private readonly IFallbackService _fallback;

    public FallbackTests()
    {
        _fallback = _engine.Get<IFallbackService>();
        // The result isn't kept; resolving it builds that singleton before any test acts.
        _engine.Get<IFallbackNotificationService>();
    }

    [Fact]
    public void The_settings_are_stored_and_the_wireless_trigger_and_reboot_options_need_fallback_enabled()
    {
        _fallback.IsWirelessTriggerEnabled = true;
        _fallback.IsFallbackOnRebootEnabled = true;
        // While fallback is off, both dependent options read false even after being set to true.
        Assert.False(_fallback.IsWirelessTriggerEnabled || _fallback.IsFallbackOnRebootEnabled);

        _fallback.IsEnabled = true;

        // Once fallback is on, both read true, and all three settings are stored as the text
        // "True".
        Assert.True(_fallback.IsWirelessTriggerEnabled && _fallback.IsFallbackOnRebootEnabled);
        var store = _engine.Get<IKeyValueService>();
        Assert.Equal(["True", "True", "True"], new[] { "IS_FALLBACK_ENABLED", "IS_STEELSERIES_WIRELESS_TRIGGER_ENABLED", "IS_FALLBACK_ON_REBOOT_ENABLED" }.Select(k => store.GetSetting(k)!.Value));
        // Counts the fallback-updated messages whose data carries a single property; these steps
        // must send ten of them.
        Assert.Equal(10, _engine.SentData("SONAR_EVENT_FALLBACK_UPDATED").Count(d => d!.AsObject().Count == 1));
    }

    [Fact]
    public void The_lists_hold_the_physical_devices_of_each_flow_and_an_exclusion_from_all_covers_the_roles_of_its_flow()
    {
        var lists = _fallback.GetFallbackDevices().ToDictionary(l => l.Key, l => l.Value.Select(d => d.Id).ToList());
        Assert.All(RenderRoles, role => Assert.Equal([Speakers], lists[role]));
        Assert.Equal([Microphone], lists[DeviceRole.ChatCapture]);

        // Each list holds one entry here, the speakers, so Single picks it. An exclusion from all
        // marks every render role but leaves ChatCapture untouched.
        var excluded = _fallback.ExcludeDeviceFromAll(Speakers).ToDictionary(l => l.Key, l => l.Value.Single());
        Assert.All(RenderRoles, role => Assert.True(excluded[role].IsExcluded));
        Assert.False(excluded[DeviceRole.ChatCapture].IsExcluded);
        // The game list's exclusions are stored as JSON under their own key.
        Assert.Equal("""{"devices":["{0.0.0.00000000}.{speakers}"]}""", _engine.Get<IKeyValueService>().GetSetting("GAME_FALLBACK_EXCLUDED_DEVICES")!.Value);

        var included = _fallback.IncludeDeviceInAll(Speakers, null!).ToDictionary(l => l.Key, l => l.Value.Single());
        Assert.All(RenderRoles, role => Assert.False(included[role].IsExcluded));
        // Excluding an id that is in no list still returns one result per list.
        Assert.Equal(_fallback.GetFallbackDevices().Count(), _fallback.ExcludeDeviceFromAll("{unknown}").Count());
    }

    [Fact]
    public void The_role_falls_back_when_its_device_goes_away_or_is_excluded_and_returns_to_it_when_it_comes_back()
    {
        var redirections = _engine.Get<IClassicRedirectionService>();
        var devices = _engine.Get<IAudioDevicesInteropService>();
        _fallback.IsEnabled = true;
        // The speakers are the only render device in the lists, so when they go away Chat has
        // nothing to fall back to.
        redirections.SetDeviceId(RedirectionId.Chat, Speakers);

        devices.SetDeviceState(Speakers, false);
        // With the speakers off and no other render device, Chat is left with an empty device id.
        Assert.Empty(redirections.GetDeviceId(RedirectionId.Chat));
        devices.SetDeviceState(Speakers, true);
        // When the speakers come back, Chat returns to them, and they are stored as the last chat
        // render choice.
        Assert.Equal(Speakers, redirections.GetDeviceId(RedirectionId.Chat));
        Assert.Equal(Speakers, _engine.Get<IKeyValueService>().GetSetting("LAST_SELECTED_CHAT_RENDER")!.Value);

        // Excluding the device in use from the chat render list also moves Chat off it, again to
        // no device.
        _fallback.ExcludeDevice(DeviceRole.ChatRender, Speakers);
        Assert.Empty(redirections.GetDeviceId(RedirectionId.Chat));
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so this removes that test's own services and data
    /// folder.
    /// </summary>
    public void Dispose() => _engine.Dispose();
}
