/*
 * Startup options gathered for the application: environment, paths, argument arrays and feature
 * switches.
 */
namespace GG.Models.ApplicationConfiguration;

public class AppConfigOptions
{
    public Env? Environment { get; set; }
    public bool EnableDebugLog { get; set; }
    /// <summary>
    /// Both argument arrays start empty rather than null, whereas the path and link strings stay
    /// null until they are assigned.
    /// </summary>
    public string[] OldGGArgs { get; set; } = [];
    public string[] Args { get; set; } = [];
    public string InstallPath { get; set; }
    public string DataPath { get; set; }
    public bool AdminAPIEnabled { get; set; }
    public bool UseAppUpdateServiceMigration { get; set; }
    public string DeepLinkUrl { get; set; }
    public bool EnableDeviceSupport { get; set; }
}
