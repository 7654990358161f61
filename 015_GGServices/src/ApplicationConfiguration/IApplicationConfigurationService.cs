/*
 * Declares a read-only view of application configuration: the environment, install, data,
 * database, log and shared paths, version values, feature flags, a deep-link URL, and analytics
 * keys and endpoints. Every value is a getter only, so consumers cannot change configuration
 * through this interface. The two install-type checks are methods rather than properties.
 */
using GG.Models.ApplicationConfiguration;
using GG.Services.OSInfo;
using GG.Services.Utilities;
using Semver;
using System;
using System.Collections.Concurrent;
using System.IO.Abstractions;
using System.Reflection;

namespace GG.Services.ApplicationConfiguration
{
    public interface IApplicationConfigurationService
    {
        Env Environment { get; }
        bool EnableDebugLog { get; }
        string InstallPath { get; }
        string DataPath { get; }
        string LegacyDataPath { get; }
        string DatabasePath { get; }
        string GGClientExecutablePath { get; }
        /// <summary>
        /// AppVersion is a parsed semantic version that supports ordering comparisons, while
        /// AssemblyVersion is exposed only as a plain string.
        /// </summary>
        SemVersion AppVersion { get; }
        string AssemblyVersion { get; }
        string SharedDataPath { get; }
        string SharedInstallPath { get; }
        string LogsPath { get; }
        bool AdminAPIEnabled { get; }
        bool UseAppUpdateServiceMigration { get; }
        string DeepLinkUrl { get; }
        bool IsLocalInstallerInstall();
        bool IsTestDeviceConnectionsInstall();
        string AnonymousAnalyticsWriteKey { get; }
        string AnonymousAnalyticsEndpoint { get; }
        string IdentifiedAnalyticsWriteKey { get; }
        string IdentifiedAnalyticsEndpoint { get; }
        bool EnableDeviceSupport { get; }
    }
}
