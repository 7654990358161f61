/*
 * Builds the in-app toast shown to the user from the live Contentful toast entry for the current
 * app locale. The image is embedded as a base64 data URI. TryGetEntry fetches the entry and makes
 * up to five attempts, one second apart, for HTTP and cancellation failures.
 * GetAndUpdateContentfulImageDataAsync reuses the single cached image JSON from the repository
 * when its URL matches, and otherwise downloads the image and overwrites that cache. Fetch
 * failures and a missing entry or Id give a null toast. During the image step, only
 * HttpRequestException and TaskCanceledException are caught.
 */
using Contentful.Core.Search;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Contentful;
using QuaraTix.Services.Contentful.Clients;
using QuaraTix.Services.Contentful.Models;
using QuaraTix.Services.Contentful.Repository;
using QuaraTix.Services.GGLocalization;
using QuaraTix.Services.HttpClients.Client;
using QuaraTix.Services.HttpClients.Repository;

namespace QuaraTix.Services.Contentful;

public class ContentfulService : IContentfulService
{
    /// <summary>
    /// This key is used both when the current app locale is null and as the fallback for unmapped
    /// locales, so it must stay in _contentfulLocales.
    /// </summary>
    private const string DefaultLocale = "en_US";
    private const string DefaultContentType = "application/octet-stream";
    /// <summary>
    /// This counts every attempt, including the first one, so a request that keeps failing makes 5
    /// calls with 4 waits in between.
    /// </summary>
    private const int MaxRetry = 5;
    private readonly int _retryDelayMs = 1000;
    private readonly IGGLocalizationService _ggLocalizationService;
    private readonly IContentClient _contentfulClient;
    private readonly ILogger _logger;
    private readonly IHttpClient _httpClient;
    private readonly IContentfulRepository _contentfulRepository;

    /// <summary>
    /// Maps app locale codes to content service locale codes; the keys match in any case.
    /// </summary>
    private static readonly Dictionary<string, string> _contentfulLocales = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { DefaultLocale,    "en-US" },
        { "es",             "es" },
        { "fr",             "fr" },
        { "de",             "de" },
        { "it",             "it" },
        { "ja",             "ja" },
        { "ko",             "ko" },
        { "pt",             "pt" },
        { "pt_br",          "pt-BR" },
        { "ru_RU",          "ru-RU" },
        { "zh_hans",        "zh-Hans" },
        { "zh_hant",        "zh-Hant" },
        { "zh_HK",          "zh-Hant-HK" }
    };

    public ContentfulService(IGGLocalizationService ggLocalizationService, IContentClient contentfulClient, ILogger logger, IHttpClientRepository httpClientRepository, IContentfulRepository contentfulRepository)
    {
        // The repository is needed only to resolve the external HTTP client below, so it is not
        // stored.
        ArgumentNullException.ThrowIfNull(httpClientRepository, nameof(httpClientRepository));

        _ggLocalizationService = ggLocalizationService ?? throw new ArgumentNullException(nameof(ggLocalizationService));
        _contentfulClient = contentfulClient ?? throw new ArgumentNullException(nameof(contentfulClient));
        _contentfulRepository = contentfulRepository ?? throw new ArgumentNullException(nameof(contentfulRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // Construction fails with InvalidOperationException when no client is registered under
        // that name, so a missing registration shows up at startup and not on the first toast
        // request.
        _httpClient = httpClientRepository.Resolve(Constants.HttpClients.ExternalHttpClient)
            ?? throw new InvalidOperationException($@"Http client ""{Constants.HttpClients.ExternalHttpClient}"" is unavailable");
    }

    public async Task<InAppToastMessage?> GetInAppToastContent()
    {
        var ggLocale = _ggLocalizationService.CurrentGGLocale ?? DefaultLocale;

        // The query selects entries of the toast content type whose IsLive field is "true", in the
        // mapped locale. Include(1) resolves linked items one level deep, which fills in the Image
        // asset.
        QueryBuilder<SonarInAppToastMessage> builder = QueryBuilder<SonarInAppToastMessage>.New
            .ContentTypeIs("sonarInAppToastMessage")
            .FieldEquals(x => x.IsLive, "true")
            .LocaleIs(GetContentfulLocale(ggLocale))
            .Include(1);

        SonarInAppToastMessage? entry = await TryGetEntry(builder);

        // An entry without an Id is treated as no toast at all.
        if (entry is null || string.IsNullOrEmpty(entry.Id))
        {
            return null;
        }

        var imageUri = NormalizeUrl(entry.Image?.File?.Url);
        ContentfulImageData? imageData;
        try
        {
            // When the entry has no image, the toast is still returned, with MediaSrc and MimeType
            // left null.
            imageData = imageUri != null
                ? await GetAndUpdateContentfulImageDataAsync(imageUri)
                : null;
        }
        catch (Exception ex) when (IsRetryableException(ex))
        {
            _logger.Error(ex, "error downloading in-app toast image");
            return null;
        }

        // Missing text fields become empty strings, so only the media fields can be null in the
        // result.
        return new InAppToastMessage
        {
            Id = entry.Id,
            Title = entry.Title ?? string.Empty,
            ShortTitle = entry.ShortTitle ?? string.Empty,
            MediaSrc = imageData?.MediaSrc,
            MimeType = imageData?.MimeType,
            ButtonText = entry.ButtonText ?? string.Empty,
            ButtonLink = entry.ButtonLink ?? string.Empty
        };
    }

    /// <summary>
    /// Returns the first matching entry, or null. When more than one entry is live, only the first
    /// one in the response is used.
    /// </summary>
    private async Task<SonarInAppToastMessage?> TryGetEntry(QueryBuilder<SonarInAppToastMessage> builder)
    {
        var attempt = 1;
        while (true)
        {
            try
            {
                return (await _contentfulClient.GetEntries(builder)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                if (IsRetryableException(ex))
                {
                    // Trace: attempts 1 to 4 fail with HttpRequestException, and each one waits
                    // 1000 ms and moves on. Attempt 5 fails, is logged, and null is returned. Any
                    // other exception type returns null on the first try.
                    if (attempt == MaxRetry)
                    {
                        _logger.Error(ex, "error calling contentful api to get in-app toast content");
                        return null;
                    }

                    attempt++;
                    await Task.Delay(_retryDelayMs);
                }
                else
                {
                    _logger.Error(ex, "error calling contentful api to get in-app toast content");
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Only the first exception of a flattened AggregateException is checked. An aggregate with no
    /// inner exceptions gives null, which counts as not retryable. TaskCanceledException also
    /// covers HttpClient timeouts.
    /// </summary>
    private static bool IsRetryableException(Exception ex)
    {
        if (ex is AggregateException ae)
        {
            ex = ae.Flatten().InnerExceptions.FirstOrDefault();
        }

        return ex is HttpRequestException || ex is TaskCanceledException;
    }

    private static Uri? NormalizeUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        if (url.StartsWith("//"))
        {
            url = "https:" + url;
        }

        return new Uri(url);
    }

    private async Task<ContentfulImageData?> GetAndUpdateContentfulImageDataAsync(Uri imageUrl)
    {
        // The repository holds a single image entry. A hit requires the stored ImageUrl to match
        // this URL's original string, ignoring case.
        var storedJson = _contentfulRepository.GetStoredImageData();

        if (!string.IsNullOrWhiteSpace(storedJson))
        {
            var stored = JsonConvert.DeserializeObject<ContentfulImageData>(storedJson);

            if (stored?.ImageUrl != null &&
                stored.ImageUrl.Equals(imageUrl.OriginalString, StringComparison.OrdinalIgnoreCase))
            {
                return stored;
            }
        }

        // Error responses are neither encoded nor cached.
        var response = await _httpClient.GetAsync(imageUrl);

        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        // When the response has no Content-Type, application/octet-stream is used, and it also
        // becomes the MIME type of the data URI.
        var contentType = response.Content.Headers.ContentType?.MediaType ?? DefaultContentType;

        var base64 = Convert.ToBase64String(
            await response.Content.ReadAsByteArrayAsync());

        // The result has the form "data:image/png;base64,<encoded bytes>" and can be used directly
        // as a media source.
        var mediaSrc = $"data:{contentType};base64,{base64}";

        var imageData = new ContentfulImageData
        {
            ImageUrl = imageUrl.ToString(),
            MediaSrc = mediaSrc,
            MimeType = contentType
        };

        var imageDataJson = JsonConvert.SerializeObject(imageData);

        // The cache has one entry, so storing this image replaces whatever image was cached
        // before. The repository only logs a failed write.
        _contentfulRepository.UpdateImageData(imageDataJson);

        return imageData;
    }

    /// <summary>
    /// The map's keys match in any case, so "ZH_hk" maps to "zh-Hant-HK". A locale such as "nl",
    /// which is not in the map, gets "en-US".
    /// </summary>
    private static string GetContentfulLocale(string ggIso)
    {
        // A locale missing from the map gets the default locale's content.
        return _contentfulLocales.TryGetValue(ggIso, out var locale) ? locale : _contentfulLocales[DefaultLocale];
    }
}
