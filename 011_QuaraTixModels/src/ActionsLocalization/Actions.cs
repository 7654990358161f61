/*
 * Holds one optional display label per controllable action, reached through
 * LocalizationKeys.Locale.Quaratix.Actions. The Master, Mic, Game, Chat, Media and Aux sources
 * each get a mute and a volume label for both the monitor and the stream mix. Any label may be
 * null when it is absent.
 */
namespace QuaraTix.Models.ActionsLocalization;

public class Actions
{
    public string? MicMute { get; set; }
    public string? MasterMonitorMute { get; set; }
    public string? MasterMonitorVolume { get; set; }
    public string? MasterStreamMute { get; set; }
    public string? MasterStreamVolume { get; set; }
    public string? MicMonitorMute { get; set; }
    public string? MicMonitorVolume { get; set; }
    public string? MicStreamMute { get; set; }
    public string? MicStreamVolume { get; set; }
    public string? GameMonitorMute { get; set; }
    public string? GameMonitorVolume { get; set; }
    public string? GameStreamMute { get; set; }
    public string? GameStreamVolume { get; set; }
    public string? ChatMonitorMute { get; set; }
    public string? ChatMonitorVolume { get; set; }
    public string? ChatStreamMute { get; set; }
    public string? ChatStreamVolume { get; set; }
    public string? MediaMonitorMute { get; set; }
    public string? MediaMonitorVolume { get; set; }
    public string? MediaStreamMute { get; set; }
    public string? MediaStreamVolume { get; set; }
    public string? AuxMonitorMute { get; set; }
    public string? AuxMonitorVolume { get; set; }
    public string? AuxStreamMute { get; set; }
    public string? AuxStreamVolume { get; set; }
    /// <summary>
    /// The remaining labels are not per-source mix pairs: one for switching the output path, then a
    /// mute and a volume label for each of the headphone and line outputs.
    /// </summary>
    public string? OutPathSwitch { get; set; }
    public string? HeadphoneOutMute { get; set; }
    public string? HeadphoneOutVolume { get; set; }
    public string? LineOutMute { get; set; }
    public string? LineOutVolume { get; set; }
}
