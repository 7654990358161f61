/*
 * Holds the configuration type string used for quickset configs.
 */
namespace QuaraTix.Services.Constants;

public static class Quickset
{
    public static readonly string SonarConfigType = "sonar";
}
