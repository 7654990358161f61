/*
 * Builds the runtime configuration once, in the constructor, from AppConfigOptions, the common
 * application data folder, the ENABLE_ADMIN_APIS variable and version.json in the install path.
 * Outside production, configured install and data paths replace the defaults, and the directories
 * are created. After the version is read, a prerelease version can switch the environment to
 * staging. The analytics key and endpoint properties are computed on every read, so they follow
 * that final environment.
 */
using System.IO.Abstractions;
using System.Reflection;
using GG.Models.ApplicationConfiguration;
using Semver;

namespace GG.Services.ApplicationConfiguration;

public class ApplicationConfigurationService : IApplicationConfigurationService
{
    private const string DevAnonymousAnalyticsWriteKey = "<anonymous-analytics-write-key>";
    private const string StageAnonymousAnalyticsWriteKey = "<stage-anonymous-analytics-write-key>";
    private const string ProdAnonymousAnalyticsWriteKey = "<anonymous-analytics-write-key>";
    private const string DevIdentifiedAnalyticsWriteKey = "<dev-identified-analytics-write-key>";
    private const string StageIdentifiedAnalyticsWriteKey = "<stage-identified-analytics-write-key>";
    private const string ProdIdentifiedAnalyticsWriteKey = "<prod-identified-analytics-write-key>";

    /// <summary>
    /// These prerelease labels are compared exactly by IsLocalInstallerInstall and
    /// IsTestDeviceConnectionsInstall.
    /// </summary>
    private static readonly string s_localInstallerVersionSuffix = "LocalInstaller";
    private static readonly string s_testDeviceConnectionsVersionSuffix = "TestDeviceConnections";
    /// <summary>
    /// Used for anonymous analytics only when the environment is Production. Every other case, and
    /// identified analytics, use the Segment endpoint.
    /// </summary>
    private const string ProductionVoidEndpoint = "void.analytics.example/v1";
    private const string SegmentEndpoint = "api.segment.io/v1";

    public Env Environment { get; }
    public bool EnableDebugLog { get; }

    public string InstallPath { get; }
    public string DataPath { get; }
    public string LegacyDataPath { get; }
    public string SharedDataPath { get; }
    public string SharedInstallPath { get; }
    public string LogsPath { get; }

    public SemVersion AppVersion { get; set; }
    public string AssemblyVersion { get; }
    public bool AdminAPIEnabled { get; }
    public string DatabasePath => Path.Combine(DataPath, "db");
    public string GGClientExecutablePath => Path.Combine(this.InstallPath, "SteelSeriesGGClient.exe");
    public bool UseAppUpdateServiceMigration { get; }
    public string DeepLinkUrl { get; }
    public bool EnableDeviceSupport { get; }

    public ApplicationConfigurationService(AppConfigOptions appConfig, IFileSystem fileSystem)
    {
        // A missing environment means Production.
        this.Environment = appConfig.Environment ?? Env.Production;
        this.EnableDebugLog = appConfig.EnableDebugLog;
        this.UseAppUpdateServiceMigration = appConfig.UseAppUpdateServiceMigration;
        this.DeepLinkUrl = appConfig.DeepLinkUrl;
        this.EnableDeviceSupport = appConfig.EnableDeviceSupport;
        if (this.Environment != Env.Production)
        {
            // The variable is honoured only outside production. bool.TryParse accepts "true" or
            // "false" in any case. A value such as "yes", or a missing variable, falls back to the
            // configured setting.
            string? adminApis = System.Environment.GetEnvironmentVariable("ENABLE_ADMIN_APIS");
            if (adminApis != null && bool.TryParse(adminApis, out bool adminApisOverride))
                this.AdminAPIEnabled = adminApisOverride;
            else
                this.AdminAPIEnabled = appConfig.AdminAPIEnabled;
        }
        else
        {
            this.AdminAPIEnabled = appConfig.AdminAPIEnabled;
        }

        // By default the install path is the app domain's base directory, and the data paths sit
        // under the common application data folder.
        this.InstallPath = System.AppDomain.CurrentDomain.BaseDirectory;
        this.SharedInstallPath = sharedPath(this.InstallPath);

        this.DataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "SteelSeries", "GG");
        this.LegacyDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "SteelSeries", "SteelSeries Engine 3");
        this.SharedDataPath = sharedPath(this.DataPath);
        this.LogsPath = Path.Combine(this.DataPath, "Logs");

        // Overrides apply only outside production. CreateDirectory also succeeds for existing
        // directories, and FullName makes each path absolute. In production this constructor
        // creates no directories.
        if (this.Environment != Env.Production)
        {
            if (!string.IsNullOrEmpty(appConfig.InstallPath))
                this.InstallPath = fileSystem.Directory.CreateDirectory(appConfig.InstallPath).FullName;

            if (!string.IsNullOrEmpty(appConfig.DataPath))
            {
                this.DataPath = fileSystem.Directory.CreateDirectory(appConfig.DataPath).FullName;
                // With an overridden data path, the legacy data path points at the same directory.
                this.LegacyDataPath = this.DataPath;
            }

            // Shared and log paths are recomputed here, because the install and data paths may
            // have changed above.
            this.SharedInstallPath = fileSystem.Directory.CreateDirectory(sharedPath(this.InstallPath)).FullName;
            this.SharedDataPath = fileSystem.Directory.CreateDirectory(sharedPath(this.DataPath)).FullName;
            this.LogsPath = fileSystem.Directory.CreateDirectory(Path.Combine(this.DataPath, "Logs")).FullName;
        }

        try
        {
            // Any failure, including a missing version.json, falls back to 0.0.0, which is not a
            // prerelease.
            this.AppVersion = VersionUtility.ParseVersionFromVersionJson(fileSystem, this.InstallPath);
        }
        catch
        {
            this.AppVersion = new SemVersion(0, 0, 0);
        }

        // Gives "unknown" when there is no entry assembly or it has no version.
        this.AssemblyVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "unknown";

        // A prerelease such as 1.0.238-Stage+de88309 turns any environment except Local,
        // Production included, into Staging. AdminAPIEnabled and the paths were already decided
        // with the earlier environment.
        if (this.AppVersion.IsPrerelease && this.Environment != Env.Local)
        {
            this.Environment = Env.Staging;
        }
    }

    public string AnonymousAnalyticsWriteKey
    {
        get
        {
            // Production and Staging get their own keys; every other environment gets the dev key.
            return this.Environment switch
            {
                Env.Production => ProdAnonymousAnalyticsWriteKey,
                Env.Staging => StageAnonymousAnalyticsWriteKey,
                _ => DevAnonymousAnalyticsWriteKey
            };
        }
    }

    public string AnonymousAnalyticsEndpoint
    {
        get
        {
            return this.Environment == Env.Production
                ? ProductionVoidEndpoint
                : SegmentEndpoint;
        }
    }

    public string IdentifiedAnalyticsWriteKey
    {
        get
        {
            return this.Environment switch
            {
                Env.Production => ProdIdentifiedAnalyticsWriteKey,
                Env.Staging => StageIdentifiedAnalyticsWriteKey,
                _ => DevIdentifiedAnalyticsWriteKey
            };
        }
    }

    public string IdentifiedAnalyticsEndpoint => SegmentEndpoint;

    /// <summary>
    /// Used to check if app version is Local.
    /// </summary>
    /// <returns>The app version is a local installer version.</returns>
    public bool IsLocalInstallerInstall()
    {
        // string.Equals is ordinal and case-sensitive. "1.0.0-LocalInstaller+abc" matches, because
        // build metadata is not part of Prerelease, but "-localinstaller" does not.
        if (this.AppVersion.Prerelease.Equals(s_localInstallerVersionSuffix))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Used to check if app version is for Device Connections testing.
    /// </summary>
    /// <returns>The app version is a Device Connections test version.</returns>
    public bool IsTestDeviceConnectionsInstall()
    {
        if (this.AppVersion.Prerelease.Equals(s_testDeviceConnectionsVersionSuffix))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Appends a "shared" subfolder to the given path.
    /// </summary>
    private static string sharedPath(string path) => Path.Combine(path, "shared");
}
