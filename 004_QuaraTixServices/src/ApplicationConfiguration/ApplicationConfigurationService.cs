/*
 * Exposes the application's runtime settings, read mostly from process environment variables and
 * in one case from IConfiguration. Most string settings are read once at construction and fall
 * back to an empty string; the environment name falls back to development. Boolean flags are on
 * only when their variable parses as true. The config-sharing hosts and the database, migration
 * and audio sample paths are computed on first access and cached in fields. The expected Sonar
 * version comes from configuration and throws when it is missing.
 */
using System;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace QuaraTix.Services.ApplicationConfiguration
{
    public class ApplicationConfigurationService : IApplicationConfigurationService
    {
        private const string ProductionEnvironment = "production";
        private const string StagingEnvironment = "staging";
        private const string DevelopmentEnvironment = "development";

        /// <summary>
        /// Used when ENVIRONMENT is unset. Both config-sharing endpoints treat it like staging.
        /// </summary>
        private const string DefaultEnvironment = DevelopmentEnvironment;

        /// <summary>
        /// Used as an environment variable name by IsDevelopmentFlagApiEnabled.
        /// </summary>
        private const string SonarDevelopmentFlagApi = "344607F9-2D8D-4139-9A5C-5655E23C4272";

        private const string QuaratixAppDataPath = "APP_DATA_PATH";
        private const string QuaratixAppInstallPath = "APP_INSTALL_PATH";
        private const string QuaratixEngineGuid = "ENGINE_GUID";
        private const string QuaratixEnvironment = "ENVIRONMENT";
        private const string QuaratixGgVersion = "GG_VERSION";
        private const string GgWebServerEndpointKey = "GG_SERVER_ADDRESS";
        private const string GgWebSocketEndpointKey = "GG_WS_ENDPOINT";
        private const string GgCertText = "GG_CERT_TEXT";
        private const string GgApiAuthToken = "GG_API_AUTH_TOKEN";
        private const string QuaratixEncryptedWebServerAddress = "QUARATIX_ENCRYPTED_WEB_SERVER_ADDRESS";
        private const string UseContentfulPreviewVenv = "USE_CONTENTFUL_PREVIEW";
        private const string IsDebugLoggingEnabledVenv = "IS_DEBUG_LOGGING_ENABLED";
        private const string UseTimeAnalysis = "USE_TIME_ANALYSIS";
        /// <summary>
        /// Unlike the other keys, this one is looked up in IConfiguration, not in the environment.
        /// </summary>
        private const string ExpectedSonarVersionVenv = "expectedVersion";

        private const string ProductionHost = "https://api.configs.example/community/configs/v1/";
        private const string StagingHost = "https://api-staging.configs.example/community/configs/v1/";
        private const string CdnProductionHost = "https://cdn.configs.example";
        private const string CdnStagingHost = "https://cdn-staging.configs.example";

        private readonly IConfiguration _configuration;
        private string _configSharingEndpoint;
        private string _configSharingCdnEndpoint;
        private string _databasePath;
        private string _databaseMigrationPath;
        private string _audioSamplePath;

        /// <summary>
        /// These initializers run once at construction, so later changes to the process environment
        /// are not seen here.
        /// </summary>
        public string DataPath { get; } = System.Environment.GetEnvironmentVariable(QuaratixAppDataPath) ?? string.Empty;
        public string EncryptedWebServerAddress { get; } = System.Environment.GetEnvironmentVariable(QuaratixEncryptedWebServerAddress) ?? string.Empty;
        public string GGCertificateText { get; } = System.Environment.GetEnvironmentVariable(GgCertText) ?? string.Empty;
        public string GGAPIAuthenticationToken { get; } = System.Environment.GetEnvironmentVariable(GgApiAuthToken) ?? string.Empty;
        public string GGWebSocketEndpoint { get; } = System.Environment.GetEnvironmentVariable(GgWebSocketEndpointKey) ?? string.Empty;
        public string InstallPath { get; } = System.Environment.GetEnvironmentVariable(QuaratixAppInstallPath) ?? string.Empty;
        public string EngineGuid { get; } = System.Environment.GetEnvironmentVariable(QuaratixEngineGuid) ?? string.Empty;
        /// <summary>
        /// Compared case-sensitively with production and staging. For example, a value of
        /// Production falls to the default branches below.
        /// </summary>
        public string Environment { get; } = System.Environment.GetEnvironmentVariable(QuaratixEnvironment) ?? DefaultEnvironment;
        public string Version { get; } = System.Environment.GetEnvironmentVariable(QuaratixGgVersion) ?? string.Empty;
        public bool UseContentfulPreview { get; } = GetEnvironmentVariableValue(UseContentfulPreviewVenv);
        public bool IsTimeAnalysisEnabled { get; } = GetEnvironmentVariableValue(UseTimeAnalysis);
        public bool IsDebugLoggingEnabled { get; } = GetEnvironmentVariableValue(IsDebugLoggingEnabledVenv);

        private string _ggWebServerEndpointKey;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ApplicationConfigurationService" /> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <exception cref="System.ArgumentNullException">configuration</exception>
        public ApplicationConfigurationService(IConfiguration configuration)
        {
            _configuration =
                configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Gets the GG local web service endpoint.
        /// </summary>
        public string GGWebServerEndpoint
        {
            get
            {
                // The variable is read again on every access while the cached value is empty or
                // whitespace, so an endpoint set after construction is still picked up. Once the
                // value is non-blank it stays fixed.
                if (string.IsNullOrWhiteSpace(_ggWebServerEndpointKey))
                {
                    _ggWebServerEndpointKey = System.Environment.GetEnvironmentVariable(GgWebServerEndpointKey) ?? string.Empty;
                }

                return _ggWebServerEndpointKey;
            }
        }

        /// <summary>
        /// Not cached, so it is read from configuration on each access. It throws
        /// InvalidOperationException when the key is missing.
        /// </summary>
        public Version ExpectedSonarVersion => 
            GetConfigurationValue<Version>(ExpectedSonarVersionVenv);

        public string ConfigSharingEndpoint
        {
            get {
                if (_configSharingEndpoint == null)
                {
                    // Only production gets the production host. Staging, development and any other
                    // value all get the staging host.
                    _configSharingEndpoint = Environment switch
                    {
                        ProductionEnvironment => ProductionHost,
                        StagingEnvironment => StagingHost,
                        _ => StagingHost
                    };
                }

                return _configSharingEndpoint;
            }
        }

        public string ConfigSharingCdnEndpoint
        {
            get
            {
                // Same rule as ConfigSharingEndpoint, cached on first read.
                return _configSharingCdnEndpoint ?? (_configSharingCdnEndpoint = Environment == ProductionEnvironment ? CdnProductionHost : CdnStagingHost);
            }
        }

        /// <summary>
        /// For example, a DataPath of C:\data gives C:\data\db. An empty DataPath gives the
        /// relative path db.
        /// </summary>
        public string DatabasePath => _databasePath ??= Path.Combine(DataPath, "db");

        public string DatabaseMigrationPath
        {
            get
            {
                // Resolved against the working directory at first access and then cached, so a
                // later directory change does not move it.
                var currentPath = Directory.GetCurrentDirectory();

                _databaseMigrationPath ??= Path.GetFullPath(Path.Combine(currentPath, "db-migrations")) ?? throw new InvalidOperationException($"Could not find migrations from '{currentPath}'");
                
                return _databaseMigrationPath;
            }
        }

        /// <summary>
        /// Same caching as DatabasePath, using the audio_samples folder.
        /// </summary>
        public string AudioSamplePath => _audioSamplePath ?? (_audioSamplePath = Path.Combine(DataPath, "audio_samples"));

        /// <summary>
        /// Unlike the flags above, this one is read from the environment on every access.
        /// </summary>
        public bool IsDevelopmentFlagApiEnabled => GetEnvironmentVariableValue(SonarDevelopmentFlagApi);

        /// <summary>Gets the boolean value of an environment variable.
        /// </summary>
        /// <param name="environmentVariable"></param>
        /// <returns>
        ///   <c>true</c> if the variable holds the value true; otherwise, <c>false</c>.
        /// </returns>
        private static bool GetEnvironmentVariableValue(string environmentVariable)
        {
            var stringValue = System.Environment.GetEnvironmentVariable(environmentVariable);

            // Unset or unparsable values such as yes or 1 give false. bool.TryParse ignores case,
            // so both True and true give true.
            return bool.TryParse(stringValue, out var value) && value;
        }

        /// <summary>
        /// Gets a configuration value by a key.
        /// </summary>
        /// <typeparam name="T">The type of the value to get.</typeparam>
        /// <param name="key">The key.</param>
        /// <returns>
        /// The configuration value as the specified type.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">
        /// Could not get configuration key '{key}'
        /// </exception>
        private T GetConfigurationValue<T>(string key)
        {
            // For value types, GetValue returns default rather than null, so the null check below
            // only catches missing reference-type values such as Version.
            var value = _configuration.GetValue<T>(key);

            if (value == null)
            {
                throw new InvalidOperationException($"Could not get configuration key '{key}'");
            }

            return value;
        }
    }
}
