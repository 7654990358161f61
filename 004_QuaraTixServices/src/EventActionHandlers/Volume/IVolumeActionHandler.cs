/*
 * Declares volume and mute actions in two families. Classic actions work per DeviceRole, and
 * stream actions are also addressed by a StreamRedirectionId. The master group repeats both
 * families without a role.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Services.EventActionHandlers.Volume;

public interface IVolumeActionHandler
{
    /// <summary>
    /// SetClassicVolume and AdjustStreamVolume take a volumeStep, whereas SetStreamVolume takes a
    /// value.
    /// </summary>
    public void SetClassicVolume(ActionSource source, DeviceRole role, float volumeStep);

    public void AdjustStreamVolume(ActionSource source, StreamRedirectionId redirectionId, DeviceRole role, float volumeStep);

    public void SetStreamVolume(ActionSource source, StreamRedirectionId redirectionId, DeviceRole role, float value);

    /// <summary>
    /// Each mute action has two overloads, one with no target state and one taking an explicit bool
    /// value.
    /// </summary>
    public void SetClassicMute(ActionSource source, DeviceRole role);

    public void SetClassicMute(ActionSource source, DeviceRole role, bool value);

    public void SetStreamMute(ActionSource source, StreamRedirectionId redirectionId, DeviceRole role);

    public void SetStreamMute(ActionSource source, StreamRedirectionId redirectionId, DeviceRole role, bool value);

    /* Master */

    public void SetClassicMasterVolume(ActionSource source, float volumeStep);

    public void AdjustStreamMasterVolume(ActionSource source, StreamRedirectionId redirectionId, float volumeStep);

    public void SetStreamMasterVolume(ActionSource source, StreamRedirectionId redirectionId, float value);

    /// <summary>
    /// Classic master mute has only the overload without a bool, unlike the stream master mute pair
    /// below it.
    /// </summary>
    public void SetClassicMasterMute(ActionSource source);

    public void SetStreamMasterMute(ActionSource source, StreamRedirectionId redirectionId);

    public void SetStreamMasterMute(ActionSource source, StreamRedirectionId redirectionId, bool value);
}
