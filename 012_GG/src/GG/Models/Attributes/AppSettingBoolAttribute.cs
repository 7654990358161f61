/*
 * Marks a bool setting property with the storage key it uses and the default value it falls back
 * to.
 */
namespace GG.Models.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public sealed class AppSettingBoolAttribute : Attribute
{
    public string DatabaseKey { get; }
    public bool DefaultValue { get; }

    public AppSettingBoolAttribute(string dbKey, bool value)
    {
        DatabaseKey = dbKey;
        DefaultValue = value;
    }
}
