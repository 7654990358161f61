using System.Collections.Generic;
using Contentful.Core.Configuration;
using Contentful.Core.Models;
using Contentful.Core.Search;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Contentful;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Contentful;
using QuaraTix.Services.Contentful.Models;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services;

/// <summary>
/// Service for communicating with the Contentful Content Management API.
/// </summary>
public class ContentfulService : IContentfulService
{
    /// <summary>
    /// Wait between retry attempts in TryGetEntry; with MaxRetry of 5 a failing call waits at most
    /// four times, about 4 seconds in all.
    /// </summary>
    private readonly int _retryDelayMs = 1000;

    /// <summary>
    /// Used when the localization service reports no current locale; it must stay a key of
    /// _contentfulLocales.
    /// </summary>
    private const string DefaultLocale = "en_US";

    private const string DefaultContentType = "application/octet-stream";

    /// <summary>
    /// Total number of attempts, counting the first call, not the number of retries after it.
    /// </summary>
    private const int MaxRetry = 5;

    /// <summary>
    /// Maps app locale codes to Contentful locale codes, in any case. An app locale missing here
    /// gets the default locale's content.
    /// </summary>
    private static readonly Dictionary<string, string> _contentfulLocales = new(StringComparer.OrdinalIgnoreCase)
    {
        { "en_US", "en-US" },
        { "es", "es" },
        { "fr", "fr" },
        { "de", "de" },
        { "it", "it" },
        { "ja", "ja" },
        { "ko", "ko" },
        { "pt", "pt" },
        { "pt_br", "pt-BR" },
        { "ru_RU", "ru-RU" },
        { "zh_hans", "zh-Hans" },
        { "zh_hant", "zh-Hant" },
        { "zh_HK", "zh-Hant-HK" }
    };

    private readonly IGGLocalizationService _ggLocalizationService;
    private readonly IContentClient _contentfulClient;
    private readonly ILogger _logger;
    private readonly IHttpClient _httpClient;
    private readonly IContentfulRepository _contentfulRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContentfulService"/> class.
    /// </summary>
    /// <param name="ggLocalizationService">The GG localization service instance.</param>
    /// <param name="contentfulClient">The Contentful client instance.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="httpClientRepository">The http client repository.</param>
    /// <param name="contentfulRepository">The Contentful repository.</param>
    public ContentfulService(
        IGGLocalizationService ggLocalizationService,
        IContentClient contentfulClient,
        ILogger logger,
        IHttpClientRepository httpClientRepository,
        IContentfulRepository contentfulRepository)
    {
        // Checked first because the http client is resolved from this repository further down.
        ArgumentNullException.ThrowIfNull(httpClientRepository);
        _ggLocalizationService   = ggLocalizationService ?? throw new ArgumentNullException(nameof(ggLocalizationService));
        _contentfulClient        = contentfulClient ?? throw new ArgumentNullException(nameof(contentfulClient));
        _contentfulRepository    = contentfulRepository ?? throw new ArgumentNullException(nameof(contentfulRepository));
        _logger                  = logger ?? throw new ArgumentNullException(nameof(logger));
        _httpClient              = httpClientRepository.Resolve(Constants.HttpClients.ExternalHttpClient) ?? throw new InvalidOperationException($"Http client \"{Constants.HttpClients.ExternalHttpClient}\" is unavailable");
    }

    /// <inheritdoc />
    /// <summary>
    /// Gets the content for in-app toast messages from Contentful.
    /// </summary>
    /// <returns>The in-app toast message model.</returns>
    public async Task<InAppToastMessage?> GetInAppToastContent()
    {
        // A null locale, or one not found in _contentfulLocales, falls back to DefaultLocale.
        var currentGGLocale = _ggLocalizationService.CurrentGGLocale ?? DefaultLocale;

        // Asks only for live entries in the mapped locale. Include(1) resolves one level of links,
        // so the linked image asset comes back with the entry.
        var builder = new QueryBuilder<SonarInAppToastMessage>()
                      .ContentTypeIs("sonarInAppToastMessage")
                      .FieldEquals(x => x.IsLive, "true")
                      .LocaleIs(GetContentfulLocale(currentGGLocale))
                      .Include(1);

        var entry = await TryGetEntry(builder);

        // Returns null when nothing is live, when every attempt failed, or when the entry has no
        // id.
        if (entry is null || string.IsNullOrEmpty(entry.Id))
        {
            return null;
        }
        
        // Try to get the image URI and load it.
        var imageUri = NormalizeUrl(entry.Image?.File?.Url);
        // Without an image URL no download is attempted, and MediaSrc and MimeType stay null.
        var imageData = imageUri is not null ? await GetAndUpdateContentfulImageDataAsync(imageUri) : null;

        // Create the toast message model.
        var toastMessage = new InAppToastMessage
        { 
            Id = entry.Id,
            Title = entry.Title ?? string.Empty,
            ShortTitle = entry.ShortTitle ?? string.Empty,
            MediaSrc = imageData?.MediaSrc,
            MimeType = imageData?.MimeType,    
            ButtonText = entry.ButtonText ?? string.Empty,
            ButtonLink = entry.ButtonLink ?? string.Empty
        };

        // Return the toast message model.
        return toastMessage;
    }

    /// <summary>
    /// Returns the first matching entry, or null on a non-retryable error or once MaxRetry attempts
    /// have failed.
    /// </summary>
    private async Task<SonarInAppToastMessage?> TryGetEntry(QueryBuilder<SonarInAppToastMessage> builder)
    {
        // Try to get the entry enough times until a configured max.
        var attempt = 1;
        do
        {
            try
            {
                return (await _contentfulClient.GetEntries(builder)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                var message = "error calling contentful api to get in-app toast content";

                var shouldRetry = IsRetryableException(ex);

                if (!shouldRetry)
                {
                    _logger.Error(ex, message);
                    return null;
                }

                // On the last attempt the error is logged and null returned, so exceptions never
                // escape to the caller.
                if (attempt == MaxRetry)
                {
                    _logger.Error(ex, message);
                    return null;
                }

                attempt++;
            }

            // Reached only after a retryable failure, because a successful call returns from
            // inside the try block.
            await Task.Delay(_retryDelayMs);
        }
        while (true);
    }

    /// <summary>
    /// Only network failures and timeouts or cancellations count as retryable.
    /// </summary>
    private static bool IsRetryableException(Exception ex)
    {
        if(ex is AggregateException ae)
        {
            // Only the first inner exception of a flattened AggregateException is inspected. An
            // aggregate with no inner exceptions leaves ex null, and that is treated as not
            // retryable.
            ex = ae.Flatten().InnerExceptions.FirstOrDefault();
        }

        return ex is HttpRequestException or TaskCanceledException;
    }

    private static Uri? NormalizeUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        // Contentful asset URLs can be protocol-relative, such as "//host/path". Without a scheme,
        // new Uri would reject them as relative.
        if(url.StartsWith("//"))
        {
            url = "https:" + url;
        }

        return new Uri(url);
    }

    /// <summary>
    /// Gets the Contentful image data for the specified Image URI.
    /// </summary>
    /// <param name="imageUrl">The Image URI to get the Contentful image data for.</param>
    /// <returns>The Contentful image data for the specified image URI.</returns>
    private async Task<ContentfulImageData?> GetAndUpdateContentfulImageDataAsync(Uri imageUrl)
    {
        // Check local storage for cached image.
        var cachedImageData = _contentfulRepository.GetStoredImageData();
        // The repository holds one cached image, so a different URL replaces it rather than adding
        // another entry.
        if (!string.IsNullOrWhiteSpace(cachedImageData))
        {
            var cachedContentfulImage = JsonConvert.DeserializeObject<ContentfulImageData>(cachedImageData);
            // Compares against OriginalString, while the cache stores ToString(). For an
            // already-canonical https URL both give the same text.
            if (cachedContentfulImage?.ImageUrl != null &&
                cachedContentfulImage.ImageUrl.Equals(imageUrl.OriginalString, StringComparison.OrdinalIgnoreCase))
            {
                return cachedContentfulImage;
            }
        }

        // Load from the network if no matching cache.
        var response = await _httpClient.GetAsync(imageUrl);
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        // Without a Content-Type header the data URI is labelled DefaultContentType.
        var contentType = response.Content.Headers.ContentType?.MediaType ?? DefaultContentType;
        var base64 = Convert.ToBase64String(await response.Content.ReadAsByteArrayAsync());

        // Example: image/png bytes 0x89 0x50 give "data:image/png;base64,iVA=".
        var mediaSrc = $"data:{contentType};base64,{base64}";

        // Save to local storage.
        var imageData = new ContentfulImageData
        {
            ImageUrl = imageUrl.ToString(),
            MediaSrc = mediaSrc,
            MimeType = contentType
        };

        var serialized = JsonConvert.SerializeObject(imageData);

        // Update local storage.
        _contentfulRepository.UpdateImageData(serialized);

        return imageData;
    }

    /// <summary>
    /// Gets the Contentful locale for the given GG ISO.
    /// </summary>
    /// <param name="ggIso">The GG ISO to translate.</param>
    /// <returns>The translate Contentful locale string.</returns>
    private static string GetContentfulLocale(string ggIso)
    {
        return _contentfulLocales.TryGetValue(ggIso, out var locale) ? locale : _contentfulLocales[DefaultLocale];
    }
}
