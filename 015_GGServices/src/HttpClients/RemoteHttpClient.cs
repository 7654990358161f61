/*
 * Reaches remote servers through a fresh factory client for each call. ResumeDownload measures any
 * partial file through the file-system abstraction and asks only for the missing bytes with a
 * Range header. It then appends to the file or rewrites it, depending on whether the server
 * answered with partial content, and reports whole percents as chunks arrive.
 */
using System.IO.Abstractions;
using System.Net;
using System.Net.Http.Headers;
using SteelSeries.GG.Logging;

namespace GG.Services.HttpClients;

/// <summary>
/// IRemoteHttpClient over the named remote client, which carries GG's User-Agent.
/// </summary>
public class RemoteHttpClient : IRemoteHttpClient
{
    private const int BufferSize = 81920;

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IFileSystem _fileSystem;
    private readonly ILogger _logger;

    public RemoteHttpClient(IHttpClientFactory httpClientFactory, IFileSystem fileSystem, ILogger logger)
    {
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    private HttpClient CreateClient() => _httpClientFactory.CreateClient(Constants.HttpClients.REMOTE_HTTP_CLIENT_NAME);

    public Task<HttpResponseMessage> GetAsync(Uri requestUri)
    {
        return CreateClient().GetAsync(requestUri);
    }

    public async Task<long> ResumeDownload(Uri requestUri, string path, IProgress<int>? progress = null)
    {
        // Zero for a missing file, so no Range header is sent and the download starts fresh.
        var existing = _fileSystem.File.Exists(path) ? _fileSystem.FileInfo.New(path).Length : 0;

        using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
        if (existing > 0)
        {
            // An open range from the current length: a 1000-byte part asks for bytes=1000- onward.
            request.Headers.Range = new RangeHeaderValue(existing, null);
        }

        // Headers only, so the body streams to disk instead of being buffered whole.
        using var response = await CreateClient().SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

        // The whole file is already here when the server has nothing past its end.
        if (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && existing > 0)
        {
            progress?.Report(100);
            return existing;
        }

        response.EnsureSuccessStatusCode();

        // A server that ignores the range sends the whole file again, which replaces the part.
        var resumed = response.StatusCode == HttpStatusCode.PartialContent;
        var done = resumed ? existing : 0;
        // Expected file size: 1000 bytes kept plus a 500-byte partial body gives 1500. It is null
        // without a Content-Length, which turns progress reporting off.
        var total = response.Content.Headers.ContentLength is long length ? done + length : (long?)null;
        _logger.Debug($"downloading {requestUri} to {path}" + (resumed ? $", resuming at {existing} bytes" : string.Empty));

        await using var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        await using var target = _fileSystem.FileStream.New(path, resumed ? FileMode.Append : FileMode.Create, FileAccess.Write);

        var buffer = new byte[BufferSize];
        var lastPercent = -1;
        int read;
        while ((read = await source.ReadAsync(buffer).ConfigureAwait(false)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
            done += read;

            // At 750 of 1500 bytes this is 50; a percent is reported only when it changes.
            if (total > 0 && (int)(done * 100 / total.Value) is var percent && percent != lastPercent)
            {
                lastPercent = percent;
                progress?.Report(percent);
            }
        }

        // Bytes in the file: the kept part plus the received body, or the body alone.
        return done;
    }
}
