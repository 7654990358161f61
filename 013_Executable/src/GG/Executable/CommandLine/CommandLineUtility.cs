/*
 * Builds an AppConfigOptions from the process arguments by parsing them with System.CommandLine
 * against a fixed set of dash-prefixed options. Parsing and invoking are separate passes over the
 * same args: the parse result splits the tokens into recognised ones (Args) and unrecognised ones
 * (OldGGArgs). The invoke pass runs the handler, which copies option values onto the shared
 * appConfig. The admin flag is then appended back onto OldGGArgs after invocation.
 */
using System.Threading.Tasks;
using System.CommandLine;
using System.Linq;

using GG.Models.ApplicationConfiguration;

namespace GG.Executable.CommandLine;

internal static class CommandLineUtility
{
    /// <summary>
    /// Get args from command line.
    /// </summary>
    public static async Task<AppConfigOptions> GetCommandLineConfigOptionsAsync(string[] args)
    {
        var devOption = new Option<bool>("-dev", "Set app environment to development");
        var installPathOption = new Option<string>("-installPath", "Location of install folder");
        var dataPathOption = new Option<string>("-dataPath", "Location of data folder");
        var enableDebugLogOption = new Option<bool>("-enableDebugLog", "Enable debug logging");
        var adminApisEnabledOption = new Option<bool>("-adminApisEnabled", "Enable admin apis");
        var deepLinkOption = new Option<string>("-deepLink", "Deep Link URL to open on the frontend");
        var useAppUpdateServiceMigrationOption = new Option<bool>("-useAppUpdateServiceMigration", "Enable update service");
        var enableDeviceSupport = new Option<bool>("-enableGGEZDeviceSupport", "Enable device module support in GGEZ");

        AppConfigOptions appConfig = new();

        var rootCommand = new RootCommand("GG Web Server");
        rootCommand.Add(devOption);
        rootCommand.Add(installPathOption);
        rootCommand.Add(dataPathOption);
        rootCommand.Add(enableDebugLogOption);
        rootCommand.Add(adminApisEnabledOption);
        rootCommand.Add(useAppUpdateServiceMigrationOption);
        rootCommand.Add(deepLinkOption);
        rootCommand.Add(enableDeviceSupport);
        // Unknown tokens are collected as unmatched instead of failing the parse, which is what
        // lets them be forwarded in OldGGArgs.
        rootCommand.TreatUnmatchedTokensAsErrors = false;


        // The handler only writes into the captured appConfig; it runs during InvokeAsync, not
        // during Parse.
        rootCommand.SetHandler((dev, installPath, dataPath, enableDebugLog, adminApisEnabled, useAppUpdateServiceMigration, deepLinkUrl, enableDeviceSupport) =>
        {
            // Environment is only changed when the flag is set, so without -dev it keeps whatever
            // AppConfigOptions defaults to.
            if (dev)
            {
                appConfig.Environment = Env.Development;
            }

            // Paths overwrite only when non-empty, keeping the default otherwise, whereas the
            // boolean and deep-link values below are assigned unconditionally.
            if (!string.IsNullOrEmpty(installPath))
            {
                appConfig.InstallPath = installPath;
            }

            if (!string.IsNullOrEmpty(dataPath))
            {
                appConfig.DataPath = dataPath;
            }

            appConfig.EnableDebugLog = enableDebugLog;
            appConfig.AdminAPIEnabled = adminApisEnabled;
            appConfig.UseAppUpdateServiceMigration = useAppUpdateServiceMigration;
            appConfig.DeepLinkUrl = deepLinkUrl;
            appConfig.EnableDeviceSupport = enableDeviceSupport;

        }, devOption, installPathOption, dataPathOption, enableDebugLogOption, adminApisEnabledOption, useAppUpdateServiceMigrationOption, deepLinkOption, enableDeviceSupport);

        var result = rootCommand.Parse(args);
        appConfig.OldGGArgs = result.UnmatchedTokens.ToArray();

        // Tokens are filtered by value. For example, args ["-dev", "-foo"] give OldGGArgs ["-foo"]
        // and Args ["-dev"]; any recognised token whose text equals an unmatched one is dropped
        // too.
        appConfig.Args = result.Tokens
            .Where(t => !appConfig.OldGGArgs.Contains(t.Value))
            .Select(t => t.Value)
            .ToList().ToArray();

        await rootCommand.InvokeAsync(args);

        if (appConfig.AdminAPIEnabled)
        {
            // The parser consumes the admin flag, so it is re-added here with a leading dash so
            // OldGGArgs still carries it.
            appConfig.OldGGArgs = [.. appConfig.OldGGArgs, $"-{adminApisEnabledOption.Name}"];
        }

        return appConfig;
    }
}
