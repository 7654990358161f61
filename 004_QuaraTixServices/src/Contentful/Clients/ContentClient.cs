/*
 * Wraps a Contentful client behind IContentClient. The constructor builds an HttpClient that this
 * object owns, and reads once from the application configuration whether preview content is used.
 * GetEntries passes each query and cancellation token straight to that client. Dispose releases
 * the HttpClient.
 */
using Contentful.Core;
using Contentful.Core.Models;
using Contentful.Core.Search;
using QuaraTix.Services.ApplicationConfiguration;

namespace QuaraTix.Services.Contentful.Clients;

public class ContentClient : IContentClient, IDisposable
{
    private const string DeliveryApiKey = "YOUR_DELIVERY_API_KEY";
    private const string PreviewApiKey = "YOUR_PREVIEW_API_KEY";
    private const string SpaceId = "YOUR_SPACE_ID";

    private readonly HttpClient _httpClient;
    private readonly ContentfulClient _client;
    private bool _disposed;

    public ContentClient(IApplicationConfigurationService applicationConfigurationService)
    {
        if (applicationConfigurationService == null)
        {
            throw new ArgumentNullException(nameof(applicationConfigurationService));
        }

        // The HttpClient is created here and handed to ContentfulClient, so this class owns it and
        // disposes it in Dispose(bool); _client itself is not disposed.
        _httpClient = new HttpClient();
        _client = new ContentfulClient(
            _httpClient,
            DeliveryApiKey,
            PreviewApiKey,
            SpaceId,
            applicationConfigurationService.UseContentfulPreview,
            "https://cdn.contentful.com/spaces/"
            );
    }

    public Task<ContentfulCollection<T>> GetEntries<T>(QueryBuilder<T> queryBuilder, CancellationToken cancellationToken = default)
    {
        return _client.GetEntries(queryBuilder, cancellationToken);
    }

    /// <summary>
    /// The _disposed flag makes repeated calls do nothing. When disposing is false, the only change
    /// is the flag, because there is no unmanaged state to release.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _httpClient.Dispose();
            }

            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        // There is no finalizer in this class, so this call only matters to a subclass that adds
        // one.
        GC.SuppressFinalize(this);
    }
}
