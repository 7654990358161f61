/*
 * Wraps a Contentful client behind IContentClient: the constructor builds one HttpClient and
 * passes it to a ContentfulClient together with the fixed delivery and preview keys, the space id
 * and the configured preview flag. GetEntries then forwards each query and cancellation token to
 * that client unchanged. The instance owns the HttpClient and releases it in Dispose.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Contentful.Core;
using Contentful.Core.Models;
using Contentful.Core.Search;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Contentful;

public class ContentClient : IContentClient, IDisposable
{
    private const string DeliveryApiKey = "<CONTENTFUL_DELIVERY_API_KEY>";
    private const string PreviewApiKey = "<CONTENTFUL_PREVIEW_API_KEY>";
    private const string SpaceId = "<CONTENTFUL_SPACE_ID>";

    private readonly HttpClient _httpClient;

    private readonly ContentfulClient _client;

    public ContentClient(IApplicationConfigurationService applicationConfigurationService)
    {
        if (applicationConfigurationService is null)
        {
            throw new ArgumentNullException(nameof(applicationConfigurationService));
        }

        _httpClient = new HttpClient();
        // The preview flag is read only once, here, so a later configuration change does not
        // switch an existing instance between delivery and preview.
        _client = new ContentfulClient(_httpClient,
            DeliveryApiKey,
            PreviewApiKey,
            SpaceId,
            applicationConfigurationService.UseContentfulPreview);
    }

    public Task<ContentfulCollection<T>> GetEntries<T>(QueryBuilder<T> queryBuilder, CancellationToken cancellationToken = default) =>
        _client.GetEntries(queryBuilder, cancellationToken);

    private bool _disposed;

    protected virtual void Dispose(bool disposing)
    {
        // The _disposed flag turns repeat Dispose calls into no-ops.
        if (!_disposed)
        {
            if (disposing)
            {
                _httpClient.Dispose();
            }

            _disposed = true;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
