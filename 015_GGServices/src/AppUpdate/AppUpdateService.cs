/*
 * Runs one update attempt for the frontend: it reports download progress, gets an installer path
 * and metadata from the download service, then checks the file's MD5 against the metadata checksum
 * and its embedded signature before announcing it is ready to install. Each outcome is sent to
 * frontend connections through the event manager. Failures return an empty string instead of
 * throwing. A failed validation also clears the update folder, so the rejected file is not picked
 * up again.
 */
using System.Text.Json;
using GG.Models.AppUpdate;
using GG.Models.Eventing;
using GG.Models.Exceptions;
using GG.Models.WebSocket.Events;
using GG.Services.Certificate;
using GG.Services.EventManager;
using GG.Services.Socket.Server;
using SteelSeries.GG.Logging;
using System.IO.Abstractions;
using System.Security.Cryptography;

namespace GG.Services.AppUpdate;

public class AppUpdateService : IAppUpdateService
{
    private readonly IFileSystem _fileSystem;
    private readonly IUpdateDownloadService _updateDownloadService;
    private readonly IVerifySignatureService _verifySignatureService;
    private readonly IEventManagerService _eventManagerService;
    private readonly ILogger _logger;
    /// <summary>
    /// Shared by every call on this instance and never reset here. The pre-increment means the
    /// first reported error carries 1, the second 2, and so on.
    /// </summary>
    private int _errorCount;

    public AppUpdateService(IFileSystem fileSystem,
        IUpdateDownloadService updateDownloadService,
        IVerifySignatureService verifySignatureService,
        IEventManagerService eventManagerService,
        ILogger logger)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _updateDownloadService = updateDownloadService ?? throw new ArgumentNullException(nameof(updateDownloadService));
        _verifySignatureService = verifySignatureService ?? throw new ArgumentNullException(nameof(verifySignatureService));
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Returns the validated installer path, or an empty string when there is no update or any step
    /// fails. The frontend tells these cases apart only by the message it received.
    /// </summary>
    public async Task<string> DownloadAndValidateUpdate()
    {
        // this is a long running task, update UI so we can show progress
        _eventManagerService.SendMessage(AppUpdateDownloadProgress.Build(0), ConnectionGroup.Frontend);

        string installerPath;
        AppUpdateMetadata? metadata;
        try
        {
            // Each percentage the download reports is forwarded to the frontend as a progress
            // message.
            var progressHandler = new SynchronousProgress<int>(progress =>
            {
                // this lets the UI show progress
                _eventManagerService.SendMessage(AppUpdateDownloadProgress.Build(progress), ConnectionGroup.Frontend);
            });
            (installerPath, metadata) = await _updateDownloadService.CheckForUpdates(progressHandler);
            // CheckForUpdates catches its own errors and then also returns an empty path. So an
            // empty path here covers both an unchanged version and a failed check, and both send
            // the version-is-current message.
            if (installerPath == String.Empty)
            {
                // the path is empty when the version has not changed
                _eventManagerService.SendMessage(AppUpdateVersionIsCurrent.Build(), ConnectionGroup.Frontend);
                return String.Empty;
            }
            // A non-empty path with null metadata lands in the catch below and is reported as a
            // download error.
            ArgumentNullException.ThrowIfNull(metadata);
        }
        catch (Exception e)
        {
            _logger.Error("error downloading installer: " + e.Message);
            _eventManagerService.SendMessage(AppUpdateDownloadError.Build(++_errorCount), ConnectionGroup.Frontend);
            return String.Empty;
        }

        try
        {
            // this lets the UI update info at the install prompt
            _eventManagerService.SendMessage(AppUpdateDownloadReady.Build(), ConnectionGroup.Frontend);

            // The using block closes the stream before the signature check runs. It also closes it
            // before ClearUpdateFolder may try to delete the file.
            using (var file = _fileSystem.File.OpenRead(installerPath))
            {
                // MD5 is only used for checksums, all security is done with signatures
                var hash = await MD5.HashDataAsync(file);
                // A null checksum, an odd-length string or a non-hex character throws here. That
                // exception is reported as a validation error.
                var expected = Convert.FromHexString(metadata.Checksum); // this will throw if the hex string could not be converted
                if (!hash.SequenceEqual(expected))
                {
                    throw new ValidationException("updater checksum validation failed");
                }
            }

            var result = _verifySignatureService.VerifyEmbeddedSignature(installerPath);
            // Any trust result other than Success rejects the installer.
            if (result != Interop.Services.WinVerify.WinVerifyTrustResult.Success)
            {
                throw new ValidationException($"bad installer verification result: {result}");
            }

            // update UI to show we are ready to install
            _eventManagerService.SendMessage(AppUpdateInstallReady.Build(metadata.Version, metadata.UpdateAvailable), ConnectionGroup.Frontend);
            return installerPath;
        }
        catch (Exception e)
        {
            _logger.Error("error validating installer: " + e.Message);
            _eventManagerService.SendMessage(AppUpdateValidationError.Build(++_errorCount), ConnectionGroup.Frontend);
            // Deleting the downloaded files means the next attempt downloads again rather than
            // reusing a file that failed the checks.
            _updateDownloadService.ClearUpdateFolder();
            return String.Empty;
        }
    }
}
