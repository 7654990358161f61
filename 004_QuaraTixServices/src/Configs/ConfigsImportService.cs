/*
 * Fetches a shared config from a link hash by reversing the encoding used on export. The hash is
 * URL-decoded and then Base64-decoded into a UTF-8 URL. That URL is fetched through the
 * config-sharing CDN HTTP client, and the JSON body is deserialized into SharedConfig. A decoding
 * failure becomes ArgumentException, and a non-success response becomes WebServiceException that
 * carries the decoded URL.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.SharedConfigs;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.HttpClients.Repository;

namespace QuaraTix.Services.Configs
{
    public class ConfigsImportService : IConfigsImportService
    {
        private readonly IHttpClientRepository _httpClientRepository;

        public ConfigsImportService(ILogger logger, IHttpClientRepository httpClientRepository)
        {
            _httpClientRepository = httpClientRepository;
        }

        public async Task<SharedConfig> GetConfigAsync(string hash)
        {
            if (string.IsNullOrEmpty(hash))
            {
                throw new ArgumentNullException(nameof(hash));
            }

            var decodedString = DecodeBase64(hash);

            var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.ConfigSharingCdnClient)
                ?? throw new InvalidOperationException($"Http client \"{Constants.HttpClients.ConfigSharingCdnClient}\" is unavailable");

            // The Uri is built without a UriKind, so the decoded text must be an absolute URL, and
            // a malformed one fails here, outside the decode catch.
            var response = await httpClient.GetAsync(new Uri(decodedString)).ConfigureAwait(true);
            if (response.IsSuccessStatusCode)
            {
                var s = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                return JsonConvert.DeserializeObject<SharedConfig>(s);
            }

            throw new WebServiceException($"Failed to import config from url {decodedString}. Received response {response.StatusCode}: {response.ReasonPhrase} from service");
        }

        private static string DecodeBase64(string hash)
        {
            // Undoes the export's URL encoding, so "YQ%3d%3d" becomes "YQ==", which decodes to
            // "a".
            var decodedUrl = HttpUtility.UrlDecode(hash);

            // Any failure in this block, such as invalid Base64, is replaced by an
            // ArgumentException that names the original hash and does not keep the inner
            // exception.
            try
            {
                var buffer = Convert.FromBase64String(decodedUrl);
                return Encoding.UTF8.GetString(buffer);
            }
            catch
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Failed to decode hash {0}.", hash));
            }
        }
    }
}
