/*
 * Fetches a shared config from the config-sharing CDN by following a hash produced at export. The
 * hash is URL-decoded and then Base64-decoded from UTF-8 into an absolute URL, which is fetched
 * with a GET, and a successful response body is deserialized as a SharedConfig. A bad hash, a
 * missing HTTP client and a non-success status each end in a distinct exception.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Constants;
using QuaraTix.Models.SharedConfigs;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    /// <inheritdoc cref="IConfigsImportService" />
    public class ConfigsImportService : IConfigsImportService
    {
        private readonly IHttpClientRepository _httpClientRepository;

        public ConfigsImportService(ILogger logger, IHttpClientRepository httpClientRepository)
        {
            _httpClientRepository = httpClientRepository;
        }

        /// <inheritdoc />
        public async Task<SharedConfig> GetConfigAsync(string hash)
        {
            if (string.IsNullOrEmpty(hash))
            {
                throw new ArgumentNullException(nameof(hash));
            }
            var decodedString = DecodeBase64(hash);
            var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.ConfigSharingCdnClient) ?? throw new InvalidOperationException($"Http client \"{Constants.HttpClients.ConfigSharingCdnClient}\" is unavailable");
            // The decoded text must be an absolute URL, or constructing the Uri throws.
            var response = await httpClient.GetAsync(new Uri(decodedString)).ConfigureAwait(true);
            if(response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<SharedConfig>(await response.Content.ReadAsStringAsync().ConfigureAwait(true));
            }
            else
            {
                // The decoded URL is part of the message, so failures show which shared config was
                // requested.
                throw new WebServiceException($"Failed to import config from url {decodedString}. Received response {response.StatusCode}: {response.ReasonPhrase} from service");
            }
        }

        private static string DecodeBase64(string hash)
        {
            // Undoes the URL encoding applied at export, turning '%2B' and similar escapes back
            // into Base64 characters.
            var unescapedStr = HttpUtility.UrlDecode(hash);

            try
            {
                var data = Convert.FromBase64String(unescapedStr);
                return Encoding.UTF8.GetString(data);
            }
            catch
            {
                throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Failed to decode hash {0}.", hash));
            }
        }
    }
}
