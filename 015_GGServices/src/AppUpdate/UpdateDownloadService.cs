/*
 * Asks a remote release endpoint whether a newer build exists for this version, OS and
 * architecture. If one does, it downloads the installer into an "updates" folder under the data
 * path through the remote client's resumable download. The endpoint is picked once at construction
 * from the configured environment. A found update's metadata is stored in the repository, while a
 * 204 reply clears both the stored metadata and the folder. Any failure during the check or
 * download is logged and returned as an empty path with null metadata, so CheckForUpdates does not
 * throw to callers.
 */
using GG.Models.AppUpdate;
using GG.Services.ApplicationConfiguration;
using GG.Services.AppID;
using GG.Services.HttpClients;
using GG.Services.OSInfo;
using SteelSeries.GG.Logging;
using System.Collections.Specialized;
using System.IO.Abstractions;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Web;

namespace GG.Services.AppUpdate;

public class UpdateDownloadService : IUpdateDownloadService
{
    /// <summary>
    /// Base endpoints only; makeUpdateCheckUrl replaces the query on every call.
    /// </summary>
    private static readonly Uri s_prodAppUpdateCheckUrl = new("https://updates.example/api/v2/releases/gg/check-version");
    private static readonly Uri s_stagingAppUpdateCheckUrl = new("https://updates-staging.example/api/v2/releases/gg/check-version");

    private readonly IFileSystem _fileSystem;
    private readonly IApplicationConfigurationService _applicationConfigurationService;
    private readonly IAppIDService _appIDService;
    private readonly IRemoteHttpClient _remoteHttpClient;
    private readonly IOSInfoService _osInfoService;
    private readonly IAppUpdateMetadataRepository _metadataRepository;
    private readonly ILogger _logger;
    private readonly Uri _baseUpdateCheckUrl;

    public UpdateDownloadService(IFileSystem fileSystem,
        IApplicationConfigurationService applicationConfigurationService,
        IAppIDService appIDService,
        IRemoteHttpClient remoteHttpClient,
        IOSInfoService osInfoService,
        IAppUpdateMetadataRepository metadataRepository,
        ILogger logger)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
        _appIDService = appIDService ?? throw new ArgumentNullException(nameof(appIDService));
        _remoteHttpClient = remoteHttpClient ?? throw new ArgumentNullException(nameof(remoteHttpClient));
        _osInfoService = osInfoService ?? throw new ArgumentNullException(nameof(osInfoService));
        _metadataRepository = metadataRepository ?? throw new ArgumentNullException(nameof(metadataRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Any environment value other than Production selects the staging endpoint, fixed for this
        // instance's lifetime.
        _baseUpdateCheckUrl = _applicationConfigurationService.Environment == Models.ApplicationConfiguration.Env.Production ? s_prodAppUpdateCheckUrl : s_stagingAppUpdateCheckUrl;
    }

    /// <summary>
    /// Only X64 maps to a value. Any other architecture is logged and sent as an empty
    /// "architecture" parameter instead of stopping the check.
    /// </summary>
    private string archString(System.Runtime.InteropServices.Architecture arch)
    {
        if (arch == Architecture.X64)
        {
            return "x64";
        }
        _logger.Error($"unknown platform arch {arch}");
        return "";
    }

    // makeUpdateCheckUrl builds the URL to call the server with our current version and platform information
    private Uri makeUpdateCheckUrl()
    {
        UriBuilder uriBuilder = new(_baseUpdateCheckUrl);
        // Parsing an empty string gives an empty collection whose ToString writes URL-encoded
        // "key=value&key=value" text. A plain NameValueCollection would not do this.
        NameValueCollection query = System.Web.HttpUtility.ParseQueryString(String.Empty);

        query.Add("current_version", _applicationConfigurationService.AppVersion.ToString());
        query.Add("platform", "windows");
        query.Add("platform_version", _osInfoService.GetOSVersion());
        query.Add("architecture", archString(_osInfoService.GetOSArch()));
        query.Add("app_guid", _appIDService.EngineID);

        // Assigning Query replaces any query on the base URI. The result looks like
        // ".../check-version?current_version=1.2.3&platform=windows&...".
        uriBuilder.Query = query.ToString();
        return uriBuilder.Uri;
    }

    // updateFolder returns the path to the update directory
    private String updateFolder()
    {
        // The download target and ClearUpdateFolder both derive their location from this, so they
        // always agree.
        return Path.Combine(_applicationConfigurationService.DataPath, "updates");
    }

    // ClearUpdateFolder clears any existing files in the update folder
    public void ClearUpdateFolder()
    {
        IEnumerable<string> files;
        try
        {
            // Only files directly in the folder are listed, and subfolders are left alone. A
            // missing folder throws, which is logged and treated as nothing to clear.
            files = _fileSystem.Directory.EnumerateFiles(updateFolder());
        }
        catch (Exception e)
        {
            _logger.Error("error enumerating update directory: " + e.Message);
            return; // nothing to do with this error, it probably doesn't exist
        }

        foreach (var file in files)
        {
            try
            {
                // A failed delete is logged at Information level and does not stop the loop, so
                // the other files are still removed.
                _fileSystem.File.Delete(file);
            }
            catch (Exception e)
            {
                _logger.Information($"error deleting update file {file}: {e.Message}");
                // keep going with the remaining files
            }
        }
    }

    // CheckForUpdates tries to find and download any available update, it returns the path to a
    // downloaded installer update or empty-string/null if there's no update
    public async Task<(string InstallerPath, AppUpdateMetadata metadata)> CheckForUpdates(IProgress<int>? progress = null)
    {
        try
        {
            var updateCheckUrl = makeUpdateCheckUrl();
            _logger.Debug($"update check: {updateCheckUrl}");
            var response = await _remoteHttpClient.GetAsync(updateCheckUrl);
            // This throws for any non-2xx status into the catch below. A 204 is a success status,
            // so it passes here and is handled next.
            response.EnsureSuccessStatusCode(); // here we are just interested in any error, it all gets logged

            // STATUS: 204
            // No update available
            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                // No update: forget any stored metadata and delete earlier downloads so a stale
                // installer is not offered.
                _metadataRepository.ClearAppUpdateMetadata();
                ClearUpdateFolder();
                return (String.Empty, null);
            }

            var bytes = await response.Content.ReadAsByteArrayAsync();
            // Deserialize returns null for a JSON body of literally "null". That case is turned
            // into an exception and handled like any other parse error.
            AppUpdateMetadata updateInfo = JsonSerializer.Deserialize<AppUpdateMetadata>(bytes) ?? throw new JsonException("could not parse update data");
            _logger.Debug($"update check response: {updateInfo}");

            // The local file name is the last path segment of the installer URL. For example,
            // ".../files/Setup.exe" is saved as "Setup.exe" in the update folder.
            var installerFileName = Path.GetFileName(updateInfo.InstallerURL);
            var downloadPath = Path.Combine(updateFolder(), installerFileName);

            var url = new Uri(updateInfo.InstallerURL);
            // The size returned by the download is recorded as FileSize in the stored copy.
            var size = await _remoteHttpClient.ResumeDownload(url, downloadPath, progress);

            // The stored copy uses the downloaded size and resets the download and install state
            // flags and the failure count. It marks the update as available and uses the local OS
            // version when the server sent none.
            var metadata = new AppUpdateMetadata
            {
                ApplicationName = updateInfo.ApplicationName,
                Checksum = updateInfo.Checksum,
                PageURL = updateInfo.PageURL,
                FileSize = size,
                IsUpdateDownloadReady = false,
                IsUpdateInstallReady = false,
                IsUpdateDownloading = false,
                OSVersion = updateInfo.OSVersion ?? _osInfoService.GetOSVersion(),
                Platform = updateInfo.Platform,
                FailureCount = 0,
                Type = updateInfo.Type,
                InstallerURL = updateInfo.InstallerURL,
                UpdateAvailable = true,
                Version = updateInfo.Version,
                Application = updateInfo.Application
            };

            _metadataRepository.StoreAppUpdateMetadata(metadata);

            // The caller receives the record as parsed from the server, not the adjusted copy
            // stored above.
            return (downloadPath, updateInfo);
        }
        catch (Exception e)
        {
            _logger.Error("error checking for update: " + e.Message);
            // Any exception from building the URL, the HTTP call, parsing or the download ends
            // here. Stored metadata and existing folder contents are left as they were.
            return (String.Empty, null);
        }
    }

}
