/*
 * Reads and writes one JSON string of image data under a single fixed key in the key-value
 * service. Both methods log any exception as a warning and swallow it. A failed update is
 * therefore silent, and a failed read returns null.
 */
using System;
using QuaraTix.Logging;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Contentful;

public class ContentfulRepository : IContentfulRepository
{
    private readonly IKeyValueService _keyValueService;
    private readonly ILogger _logger;
    private const string ContentfulImageDataKey = "CONTENTFUL_IMAGE_DATA";

    public ContentfulRepository(IKeyValueService keyValueService, ILogger logger)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string GetStoredImageData()
    {
        try
        {
            // The null-conditional also returns null when the key has no setting, so callers
            // cannot tell a missing key from a failed read.
            return _keyValueService.GetSetting(ContentfulImageDataKey)?.Value;
        }
        catch (Exception exception)
        {
            _logger.Warning(exception, "Unable to get CONTENTFUL_IMAGE_DATA");
        }
        return null;
    }

    public void UpdateImageData(string imageDataJson)
    {
        try
        {
            _keyValueService.Update(ContentfulImageDataKey, imageDataJson);
        }
        catch (Exception exception)
        {
            _logger.Warning(exception, $"Unable to update {ContentfulImageDataKey} with '{imageDataJson}'");
        }
    }
}
