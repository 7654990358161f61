namespace GG.Services.HttpClients;

/// <summary>
/// Requests to servers outside this machine, through the named remote client.
/// </summary>
public interface IRemoteHttpClient
{
    Task<HttpResponseMessage> GetAsync(Uri requestUri);

    /// <summary>
    /// Downloads to path, continuing a partial file left there by an earlier call. Progress is
    /// reported in percent; the result is the size of the finished file.
    /// </summary>
    Task<long> ResumeDownload(Uri requestUri, string path, IProgress<int>? progress = null);
}
