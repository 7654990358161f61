/*
 * Parses a stored JSON string into a JObject for the Config Data and DefaultData members during
 * mapping.
 */
using AutoMapper;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuaraTix.Services.AutoMapper.ValueConverters;

public class StringToJObjectValueConverter : IValueConverter<string, JObject>
{
    public JObject Convert(string sourceMember, ResolutionContext context)
    {
        return JsonConvert.DeserializeObject<JObject>(sourceMember);
    }
}
