using System.IO.Abstractions;
using System.Text.Json;
using GG.Models.ApplicationConfiguration;
using GG.Services.ApplicationConfiguration;

namespace GG.Services.Authentication;

/// <summary>
/// Service for managing token rotation and refresh operations.
/// </summary>
public class AuthenticationService : IAuthenticationService
{
    private const string EnvStage = "staging";
    private const string EnvProduction = "production";

    /// <summary>
    /// Gets the Auth Environment (staging / production).
    /// </summary>
    public string AuthEnvironment { get; }

    public AuthenticationService(IApplicationConfigurationService applicationConfigurationService, IFileSystem fileSystem)
    {
        ArgumentNullException.ThrowIfNull(applicationConfigurationService);
        
        // Production is the default; staging is chosen by build environment, an enabled admin API
        // or the override file.
        AuthEnvironment = EnvProduction;

        // An enabled admin API picks staging even on a production build.
        if (applicationConfigurationService.Environment == Env.Staging || applicationConfigurationService.AdminAPIEnabled)
        {
            AuthEnvironment = EnvStage;
        }
        
        // Run normal environment detection only on Prod/Stage builds.
        if (applicationConfigurationService.Environment != Env.Production || applicationConfigurationService.AdminAPIEnabled)
        {   
            // If not in one of the main environments, check for "baseEnv.json" for overrides in test scenarios.
            var dataFile = Path.Combine(applicationConfigurationService.SharedDataPath, "baseEnv.json");
                
            // With no file, or no "baseAccountsUrl" key, the choice made above stands.
            if (fileSystem.File.Exists(dataFile))
            {
                var json = fileSystem.File.ReadAllText(dataFile);
                var configData = JsonSerializer.Deserialize<Dictionary<string, string>>(json);

                if (configData != null && configData.TryGetValue("baseAccountsUrl", out var urlString))
                {
                    // A relative or malformed URL throws here, and the constructor fails with it.
                    var uri = new Uri(urlString);
                    // Only the host suffix matters: a ".digital" host means staging, any other
                    // host means production, even on a staging build.
                    if (uri.Host.EndsWith(".digital"))
                    {
                        AuthEnvironment = EnvStage;
                    }
                    else
                    {
                        AuthEnvironment = EnvProduction;
                    }
                }
            }
        }
    }
}
