/*
 * Declares read-only application settings: install, data, database, migration and audio sample
 * paths, local web server, web socket and certificate values, config sharing endpoints, identity,
 * version and environment strings, and on/off switches for preview content, time analysis,
 * development flags and debug logging.
 */
using System;

namespace QuaraTix.Services.Interfaces
{
    public interface IApplicationConfigurationService
    {
        /// <summary>
        /// Gets the install path.
        /// </summary>
        string InstallPath { get; }

        /// <summary>
        /// Gets the data path.
        /// </summary>
        string DataPath { get; }

        string GGWebServerEndpoint { get; }

        string GGAPIAuthenticationToken { get; }

        string GGWebSocketEndpoint { get; }

        string GGCertificateText { get; }

        string EncryptedWebServerAddress { get; }

        string EngineGuid { get; }

        string Version { get; }

        /// <summary>
        /// Typed as System.Version rather than string, so it compares by version ordering instead
        /// of by text.
        /// </summary>
        Version ExpectedSonarVersion { get; }

        string Environment { get; }

        string DatabasePath { get; }

        string DatabaseMigrationPath { get; }

        string AudioSamplePath { get; }

        string ConfigSharingEndpoint { get; }

        string ConfigSharingCdnEndpoint { get; }
        bool UseContentfulPreview { get; }
        bool IsTimeAnalysisEnabled { get; }
        bool IsDevelopmentFlagApiEnabled { get; }
        bool IsDebugLoggingEnabled { get; }
    }
}
