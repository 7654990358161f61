/*
 * Attaches a display string to an enum member, which EnumExtensions.StringValue reads back.
 */
namespace GG.Models.Attributes;

[AttributeUsage(AttributeTargets.Field)]
public sealed class StringValueAttribute : Attribute
{
    public string Value { get; }

    public StringValueAttribute(string value)
    {
        this.Value = value;
    }
}
