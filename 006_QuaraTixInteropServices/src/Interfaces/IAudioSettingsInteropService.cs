using QuaraTix.Interop.Services.Models;

namespace QuaraTix.Interop.Services.Interfaces;

/// <summary>
/// The settings of the audio engine's effect processing on one virtual device, named by its
/// repository id ("Game", "ChatRender", "ChatCapture", "Media", "Aux"). T is bool, int, float or
/// string.
/// </summary>
public interface IAudioSettingsInteropService
{
    T GetSettingValue<T>(string repositoryId, AudioSetting setting);

    void SetSettingValue<T>(string repositoryId, AudioSetting setting, T value);
}
