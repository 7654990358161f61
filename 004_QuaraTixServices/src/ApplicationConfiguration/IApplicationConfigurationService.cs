/*
 * Declares read-only application settings: file system paths, remote endpoints, an authentication
 * token and certificate text, identifiers, an environment name and boolean switches. Every member
 * is a getter, so consumers can read settings but cannot change them through this contract.
 */
using System;
namespace QuaraTix.Services.ApplicationConfiguration;

public interface IApplicationConfigurationService
{
    string InstallPath { get; }

    string DataPath { get; }

    string GGWebServerEndpoint { get; }

    string GGAPIAuthenticationToken { get; }

    string GGWebSocketEndpoint { get; }

    string GGCertificateText { get; }

    string EncryptedWebServerAddress { get; }

    string EngineGuid { get; }

    string Version { get; }

    /// <summary>
    /// Typed as System.Version rather than string, so callers can compare it with other Version
    /// values directly.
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
