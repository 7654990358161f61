// Stand-in for the audio engine's effect processing (APO) settings, whose driver this machine lacks:
// each value is kept in memory per repository id and setting. A setting never written reads as its
// type's empty value, and a linear gain as unity.
using System.Collections.Concurrent;
using System.Globalization;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;

namespace WindowsAudio.StandIns;

public class AudioSettingsStandIn : IAudioSettingsInteropService
{
    private readonly ConcurrentDictionary<(string, AudioSetting), object> _values = new();

    public T GetSettingValue<T>(string repositoryId, AudioSetting setting)
    {
        ArgumentException.ThrowIfNullOrEmpty(repositoryId);

        if (!_values.TryGetValue((repositoryId, setting), out var value))
        {
            return typeof(T) == typeof(string) ? (T)(object)string.Empty
                : typeof(T) == typeof(float) && setting.ToString().Contains("Lin") ? (T)(object)1f
                : default;
        }

        return value is null or T ? (T)value : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public void SetSettingValue<T>(string repositoryId, AudioSetting setting, T value)
    {
        ArgumentException.ThrowIfNullOrEmpty(repositoryId);

        _values[(repositoryId, setting)] = value;
    }
}
