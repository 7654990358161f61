/*
 * Marks a date setting property with its storage key and a default, which is given as text and
 * parsed once.
 */
using System.Globalization;

namespace GG.Models.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public sealed class AppSettingDateTimeAttribute : Attribute
{
    public string DatabaseKey { get; }
    public DateTimeOffset DefaultValue { get; }

    public AppSettingDateTimeAttribute(string dbKey, string value)
    {
        DatabaseKey = dbKey;
        // Parsing uses the invariant culture, so the same default text reads the same on every
        // locale; text that does not parse throws when the attribute is read.
        DefaultValue = DateTimeOffset.Parse(value, CultureInfo.InvariantCulture);
    }
}
