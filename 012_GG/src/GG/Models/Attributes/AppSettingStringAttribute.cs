/*
 * Marks a string setting property with the storage key it uses and its default value.
 */
namespace GG.Models.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public sealed class AppSettingStringAttribute : Attribute
{
    public string DatabaseKey { get; }
    public string DefaultValue { get; }

    public AppSettingStringAttribute(string dbKey, string value)
    {
        DatabaseKey = dbKey;
        DefaultValue = value;
    }
}
