/*
 * Holds optional display text for mixer actions, one nullable string per action, covering
 * per-channel monitor and stream mixes, mute toggles, master volume steps, output switching,
 * device switching and ChatMix; nothing here fills or reads them.
 */
namespace QuaraTix.Models.Localization.QuaraTix.Actions;

public record ActionLocalizations
{
    /// <summary>
    /// Monitor and Stream entries come in pairs for Aux, Chat, Game, Master, Media and Mic.
    /// </summary>
    public string? AuxMonitor
    {
        get;
        set;
    }

    public string? AuxStream
    {
        get;
        set;
    }

    public string? ChatMonitor
    {
        get;
        set;
    }

    public string? ChatStream
    {
        get;
        set;
    }

    public string? GameMonitor
    {
        get;
        set;
    }

    public string? GameStream
    {
        get;
        set;
    }

    public string? MasterMonitor
    {
        get;
        set;
    }

    public string? MasterStream
    {
        get;
        set;
    }

    public string? MediaMonitor
    {
        get;
        set;
    }

    public string? MediaStream
    {
        get;
        set;
    }

    public string? MicMonitor
    {
        get;
        set;
    }

    /// <summary>
    /// Mic also has a mute entry; the master mute appears later beside the volume steps.
    /// </summary>
    public string? MicMute
    {
        get;
        set;
    }

    public string? MicStream
    {
        get;
        set;
    }

    /// <summary>
    /// One switch entry plus one entry for each output, headphone and line.
    /// </summary>
    public string? OutPathSwitch
    {
        get;
        set;
    }

    public string? HeadphoneOut
    {
        get;
        set;
    }

    public string? LineOut
    {
        get;
        set;
    }

    public string? DeviceChange
    {
        get;
        set;
    }

    public string? MasterMute
    {
        get;
        set;
    }

    public string? MasterVolumeUp
    {
        get;
        set;
    }

    public string? MasterVolumeDown
    {
        get;
        set;
    }

    /// <summary>
    /// Device switching has entries for Game, Chat, Media, Aux and Mic, but not Master.
    /// </summary>
    public string? GameDeviceSwitch
    {
        get;
        set;
    }

    public string? ChatDeviceSwitch
    {
        get;
        set;
    }

    public string? MediaDeviceSwitch
    {
        get;
        set;
    }

    public string? AuxDeviceSwitch
    {
        get;
        set;
    }

    public string? MicDeviceSwitch
    {
        get;
        set;
    }

    /// <summary>
    /// ChatMix has one text for each side, chat and game.
    /// </summary>
    public string? ChatMixChat
    {
        get;
        set;
    }

    public string? ChatMixGame
    {
        get;
        set;
    }
}
