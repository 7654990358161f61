/*
 * Record pairing a setting key with an untyped value, both settable; equality compares both
 * fields.
 */
namespace QuaraTix.Models.Events.GGAppSettingChanged;

public record GGAppSettingChanged
{
    private string _key;
    public string Key
    {
        get => _key;
        set => _key = value;
    }

    private object _value;
    public object Value
    {
        get => _value;
        set => _value = value;
    }
}
