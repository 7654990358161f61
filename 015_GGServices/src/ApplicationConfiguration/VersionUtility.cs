/*
 * Reads the "version" entry of version.json in a given directory and parses it as a strict
 * semantic version. A missing file throws FileNotFoundException. Read, JSON or parse failures are
 * wrapped in InvalidOperationException, and a file without a "version" entry gives 0.0.0.
 */
namespace GG.Services.ApplicationConfiguration;

using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Text.Json;

using Semver;

public static class VersionUtility
{
    public static SemVersion ParseVersionFromVersionJson(IFileSystem fileSystem, string path)
    {
        // .VersionJson examples:
        /*
         * {
         * "version": "1.0.238-Stage+de88309",
         * "engine_version": "0.0.0.0-Stage"
         * }
         */
        string versionPath = Path.Combine(path, "version.json");
        if (fileSystem.File.Exists(versionPath))
        {
            try
            {
                string json = fileSystem.File.ReadAllText(versionPath);
                Dictionary<string, string>? versionData = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
                if (versionData != null && versionData.TryGetValue("version", out string? versionString))
                {
                    // Strict style needs major, minor and patch with no leading "v".
                    // "1.0.238-Stage+de88309" parses with prerelease "Stage" and metadata
                    // "de88309".
                    return SemVersion.Parse(versionString, SemVersionStyles.Strict);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to parse version from {versionPath}. Using default version. {ex.Message}", ex);
            }
        }
        else
        {
            throw new FileNotFoundException($"version.json not found at {versionPath}. Using default version.");
        }

        return new(0, 0, 0);
    }
}
