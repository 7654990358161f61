/*
 * Exports a stored config as a shareable app deep link. The config is turned into its shared form,
 * stamped with the current user's full name as author and optionally renamed, then posted as JSON
 * through the config-sharing HTTP client. The share URL from the response is then UTF-8 encoded,
 * converted to Base64 and URL-encoded into the deep-link import query, which is the form the
 * import service decodes.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Constants;
using QuaraTix.Models.SharedConfigs;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.HttpClients.Repository;
using QuaraTix.Services.Users;

namespace QuaraTix.Services.Configs
{
    public class ConfigsExportService : IConfigsExportService
    {
        private static readonly string _exportUri = string.Empty;

        private readonly IConfigsService _configsService;

        private readonly IHttpClientRepository _httpClientRepository;

        private readonly IUserService _userService;

        private readonly IGGDeepLinkService _ggDeepLinkService;

        public ConfigsExportService(IHttpClientRepository httpClientRepository, IConfigsService configsService,
            IUserService userService, IGGDeepLinkService ggDeepLinkService)
        {
            _httpClientRepository = httpClientRepository;
            _configsService = configsService;
            _userService = userService;
            _ggDeepLinkService = ggDeepLinkService;
        }

        public async Task<string> ExportAsync(Guid id, string name)
        {
            // An empty Guid is rejected before any HTTP client is resolved or config is looked up.
            if (id == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(id));
            }

            // Resolve can return null when no client is registered under this name, and that case
            // becomes an exception here.
            var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.ConfigSharingClient)
                ?? throw new InvalidOperationException($"Http client \"{Constants.HttpClients.ConfigSharingClient}\" is unavailable");

            var jsonConfig = JsonConvert.SerializeObject(GetConfigToShare(id, name));

            var exportUrl = string.Empty;
            using var stringBody = new StringContent(jsonConfig, Encoding.UTF8, "application/json");
            var response = await httpClient.PostAsync(new Uri(_exportUri, UriKind.Relative), stringBody).ConfigureAwait(true);
            // On success the body is read as SharedConfigResponse and only its ShareUrl is kept,
            // while any other status throws WebServiceException with the status code and reason
            // phrase.
            if (response.IsSuccessStatusCode)
            {
                var s = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                var result = JsonConvert.DeserializeObject<SharedConfigResponse>(s);
                exportUrl = result.ShareUrl.ToString();
            }
            else
            {
                throw new WebServiceException(
                    $"Failed to export config {id}. Received response {response.StatusCode}: {response.ReasonPhrase} from service");
            }

            // Base64 output can contain "+", "/" and "=", so it is URL-encoded before going into
            // the query; for example, a URL "a" becomes the bytes 0x61, then "YQ==", then
            // "YQ%3d%3d".
            var encodedUrl = HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(exportUrl)));
            var deepLinkPath = $"config/v1/import?url={encodedUrl}";
            return await _ggDeepLinkService.GetDeepLink(SubApplication.AppName, deepLinkPath)
                .ConfigureAwait(true);
        }

        private SharedConfig GetConfigToShare(Guid id, string name)
        {
            // A missing config raises ArgumentException before any request is sent.
            var config = _configsService.GetConfig(id) ?? throw new ArgumentException("config");
            var result = config.ToShared();
            var user = _userService.User;
            result.Metadata.Author = user.FullUserName;

            // A null or empty name keeps whatever name ToShared produced.
            if (!string.IsNullOrEmpty(name))
            {
                result.Metadata.Name = name;
            }

            return result;
        }
    }
}
