/*
 * Guards a string argument, throwing ArgumentNullException for both null and empty values.
 */
namespace QuaraTix.Services.Services;

public static class Validation
{
    public static void NotNullOrEmpty(string value, string variableName)
    {
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentNullException(variableName, "Cannot be null or empty");
        }
    }
}
