/*
 * Persists the one cached toast-image JSON string under a single key-value setting. Reads and
 * writes log any failure as a warning and swallow it. A failed read therefore looks like an empty
 * cache, and a failed write is a silent no-op. The caller owns the JSON format.
 */
using QuaraTix.Logging;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.Contentful.Repository;

public class ContentfulRepository : IContentfulRepository
{
    private const string ContentfulImageDataKey = "CONTENTFUL_IMAGE_DATA";
    private readonly IKeyValueService _keyValueService;
    private readonly ILogger _logger;

    public ContentfulRepository(IKeyValueService keyValueService, ILogger logger)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string? GetStoredImageData()
    {
        try
        {
            // A missing setting also gives null, so callers cannot tell "never cached" apart from
            // "read failed".
            return _keyValueService.GetSetting(ContentfulImageDataKey)?.Value;
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, $"Unable to get {ContentfulImageDataKey}");
        }

        return null;
    }

    public void UpdateImageData(string imageDataJson)
    {
        try
        {
            // Each update overwrites the previous value under the same key.
            _keyValueService.Update(ContentfulImageDataKey, imageDataJson);
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, $"Unable to update {ContentfulImageDataKey} with '{imageDataJson}'");
        }
    }
}
