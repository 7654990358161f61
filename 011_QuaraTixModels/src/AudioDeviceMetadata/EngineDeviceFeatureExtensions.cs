/*
 * Turns an EngineDeviceFeature value into display text, using its Description attribute when the
 * enum member has one and otherwise the member's name.
 */
using System.ComponentModel;

namespace QuaraTix.Models.AudioDeviceMetadata;

public static class EngineDeviceFeatureExtensions
{
    public static string GetDescription(this EngineDeviceFeature enumerationValue)
    {
        System.Reflection.MemberInfo[] memInfo = typeof(EngineDeviceFeature)
            .GetMember(enumerationValue.ToString());

        if (memInfo is {Length: > 0})
        {
            var attributes = memInfo[0].GetCustomAttributes(
                typeof(DescriptionAttribute), false);

            if (attributes is {Length: > 0})
            {
                return ((DescriptionAttribute) attributes[0]).Description;
            }
        }

        // A value that matches no single member, such as an undefined number, or that has no
        // Description attribute ends here as its plain ToString text.
        return enumerationValue.ToString();
    }
}
