/*
 * Exposes application settings, mostly read from process environment variables and one read from
 * an injected IConfiguration. The auto-property initializers read the environment once, when the
 * instance is built, so later changes to those variables are not seen. GGWebServerEndpoint keeps
 * re-reading until it gets a non-blank value, and IsDevelopmentFlagApiEnabled reads on every
 * access. Host and path properties are computed on first access and cached in private fields.
 * Missing string variables become empty strings, except Environment, which falls back to
 * "development".
 */
using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    public class ApplicationConfigurationService : IApplicationConfigurationService
    {
        private const string ProductionEnvironment = "production";
        private const string StagingEnvironment = "staging";
        private const string DevelopmentEnvironment = "development";
        private const string DefaultEnvironment = DevelopmentEnvironment;
        /// <summary>
        /// IsDevelopmentFlagApiEnabled uses this value as the name of an environment variable.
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
        /// ExpectedSonarVersion looks this key up in IConfiguration, not in the process
        /// environment.
        /// </summary>
        private const string ExpectedSonarVersionVenv = "expectedVersion";

        private const string ProductionHost =
            "https://api.production.example/community/configs/v1/";

        private const string StagingHost =
            "https://api.staging.example/community/configs/v1/";

        private const string CdnProductionHost = "https://cdn.production.example";
        private const string CdnStagingHost = "https://cdn.staging.example";

        private readonly IConfiguration _configuration;
        private string _configSharingEndpoint;
        private string _configSharingCdnEndpoint;
        private string _databasePath;
        private string _databaseMigrationPath;
        private string _audioSamplePath;
        private string _ggWebServerEndpointKey;

        public string DataPath { get; } = System.Environment.GetEnvironmentVariable(QuaratixAppDataPath) ?? string.Empty;
        public string EncryptedWebServerAddress { get; } = System.Environment.GetEnvironmentVariable(QuaratixEncryptedWebServerAddress) ?? string.Empty;
        public string GGCertificateText { get; } = System.Environment.GetEnvironmentVariable(GgCertText) ?? string.Empty;
        public string GGAPIAuthenticationToken { get; } = System.Environment.GetEnvironmentVariable(GgApiAuthToken) ?? string.Empty;
        public string GGWebSocketEndpoint { get; } = System.Environment.GetEnvironmentVariable(GgWebSocketEndpointKey) ?? string.Empty;
        public string InstallPath { get; } = System.Environment.GetEnvironmentVariable(QuaratixAppInstallPath) ?? string.Empty;
        public string EngineGuid { get; } = System.Environment.GetEnvironmentVariable(QuaratixEngineGuid) ?? string.Empty;
        /// <summary>
        /// Both host selectors below compare this value case-sensitively, so "Production" does not
        /// match "production" and is given the staging hosts.
        /// </summary>
        public string Environment { get; } = System.Environment.GetEnvironmentVariable(QuaratixEnvironment) ?? DefaultEnvironment;
        public string Version { get; } = System.Environment.GetEnvironmentVariable(QuaratixGgVersion) ?? string.Empty;
        public bool UseContentfulPreview { get; } = GetEnvironmentVariableValue(UseContentfulPreviewVenv);
        public bool IsTimeAnalysisEnabled { get; } = GetEnvironmentVariableValue(UseTimeAnalysis);
        public bool IsDebugLoggingEnabled { get; } = GetEnvironmentVariableValue(IsDebugLoggingEnabledVenv);

        public ApplicationConfigurationService(IConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public string GGWebServerEndpoint
        {
            get
            {
                // While the cached value is blank, every access reads the variable again; once it
                // is non-blank it is kept for the life of the instance.
                if (string.IsNullOrWhiteSpace(_ggWebServerEndpointKey))
                    _ggWebServerEndpointKey = System.Environment.GetEnvironmentVariable(GgWebServerEndpointKey) ?? string.Empty;
                
                return _ggWebServerEndpointKey;
            }
        }

        /// <summary>
        /// This is not cached: each access queries IConfiguration, and a missing key throws
        /// InvalidOperationException through GetConfigurationValue.
        /// </summary>
        public Version ExpectedSonarVersion => GetConfigurationValue<Version>(ExpectedSonarVersionVenv);

        public string ConfigSharingEndpoint
        {
            get
            {
                if (_configSharingEndpoint == null)
                {
                    // Only "production" maps to ProductionHost. "staging", the default
                    // "development" and any other value all map to StagingHost.
                    _configSharingEndpoint = Environment switch
                    {
                        ProductionEnvironment => ProductionHost,
                        StagingEnvironment => StagingHost,
                        _ => StagingHost
                    };
                }

                return new string(_configSharingEndpoint);
            }
        }

        public string ConfigSharingCdnEndpoint
        {
            get
            {
                // Exact "production" selects the production CDN; every other environment,
                // including development, gets the staging CDN.
                if (_configSharingCdnEndpoint == null)
                    _configSharingCdnEndpoint = Environment == ProductionEnvironment
                        ? CdnProductionHost
                        : CdnStagingHost;

                return new string(_configSharingCdnEndpoint);
            }
        }

        /// <summary>
        /// With an empty DataPath this becomes "db", which is a path relative to the current
        /// directory. It is cached on first access.
        /// </summary>
        public string DatabasePath => _databasePath ??= Path.Combine(DataPath, "db");

        public string DatabaseMigrationPath
        {
            get
            {
                string currentFolder = Directory.GetCurrentDirectory();
                // The working directory at the first access decides the cached path; later
                // directory changes do not alter it, although the directory is read on every call.
                return _databaseMigrationPath ??= Path.GetFullPath(Path.Combine(currentFolder, "db-migrations"))
                                                  ?? throw new InvalidOperationException($"Could not find migrations from '{currentFolder}'");
            }
        }

        /// <summary>
        /// This follows the same rule as DatabasePath: with an empty DataPath the result is the
        /// relative path "audio_samples".
        /// </summary>
        public string AudioSamplePath => _audioSamplePath ??= Path.Combine(DataPath, "audio_samples");

        public bool IsDevelopmentFlagApiEnabled => GetEnvironmentVariableValue(SonarDevelopmentFlagApi);

        /// <summary>
        /// Returns true only when the variable parses as a boolean and is true. bool.TryParse
        /// accepts "true" in any letter case, while "1", "yes" or an unset variable give false.
        /// </summary>
        private static bool GetEnvironmentVariableValue(string environmentVariable) =>
            bool.TryParse(System.Environment.GetEnvironmentVariable(environmentVariable), out bool result) && result;

        /// <summary>
        /// The null check only rejects missing reference-type values. For a value type T, a missing
        /// key returns default(T), such as 0, without throwing.
        /// </summary>
        private T GetConfigurationValue<T>(string key)
        {
            var result = _configuration.GetValue<T>(key);
            if (result is null)
                throw new InvalidOperationException($"Could not get configuration key '{key}'");

            return result;
        }
    }
}
