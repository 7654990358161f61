/*
 * Publishes a stored config for sharing and returns a deep link that another client can use to
 * import it. ExportAsync loads the config, converts it to its shared form with the current user as
 * author and an optional name override, and posts it as JSON to the config-sharing client. It then
 * packs the share URL that comes back into a Base64, URL-encoded query parameter on an import path
 * and asks the deep-link service for the final link. ConfigsImportService.DecodeBase64 reverses
 * that packing.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Constants;
using QuaraTix.Services.Constants;
using QuaraTix.Services.DTO;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    public class ConfigsExportService : IConfigsExportService
    {
		/// <summary>
		/// Relative URI for the POST, resolved against the base address of the config-sharing HTTP
		/// client.
		/// </summary>
		private static readonly string _exportUri = string.Empty;

        private readonly IConfigsService _configsService;
        private readonly IHttpClientRepository _httpClientRepository;
        private readonly IUserService _userService;
        private readonly IGGDeepLinkService _ggDeepLinkService;

        public ConfigsExportService(
            IHttpClientRepository httpClientRepository,
            IConfigsService configsService,
            IUserService userService,
            IGGDeepLinkService ggDeepLinkService)
        {
            _httpClientRepository = httpClientRepository;
            _configsService = configsService;
            _userService = userService;
            _ggDeepLinkService = ggDeepLinkService;
        }

        public async Task<string> ExportAsync(Guid id, string name)
        {
            // An empty Guid is treated like a missing argument.
            if (id == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(id));
            }
            var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.ConfigSharingClient) ?? throw new InvalidOperationException($"Http client \"{Constants.HttpClients.ConfigSharingClient}\" is unavailable");
            var config = GetConfigToShare(id, name);
            var configJson = JsonConvert.SerializeObject(config);
            var sharedUrl = string.Empty;

            using (var stringBody = new StringContent(configJson, Encoding.UTF8, "application/json"))
            {
                // A non-success status throws WebServiceException with the status code and reason
                // phrase, so the caller never gets a link to an unshared config.
                var response = await httpClient.PostAsync(new Uri(_exportUri, UriKind.Relative), stringBody).ConfigureAwait(true);
                if (response.IsSuccessStatusCode)
                {
                    var responseBody = JsonConvert.DeserializeObject<SharedConfigResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(true));
                    sharedUrl = responseBody.ShareUrl.ToString();
                }
                else
                {
                    throw new WebServiceException($"Failed to export config {id}. Received response {response.StatusCode}: {response.ReasonPhrase} from service");
                }
            }

            // Base64 can contain '+', '/' and '=', so it is URL-encoded to survive as a query
            // value.
            var base64shareUrl = HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(sharedUrl)));
            var meetingStreamsImportUri = $"config/v1/import?url={base64shareUrl}";

            return await _ggDeepLinkService.GetDeepLink(SubApplication.AppName, meetingStreamsImportUri).ConfigureAwait(true);
        }

        private Models.SharedConfigs.SharedConfig GetConfigToShare(Guid id, string name)
        {
            // An unknown id fails here, before any network call is made.
            var config = _configsService.GetConfig(id) ?? throw new ArgumentException("config");
            var sharedConfig = config.ToShared();
            var user = _userService.User;
            sharedConfig.Metadata.Author = user.FullUserName;

            // A null or empty name keeps the name the config already had.
            if (!string.IsNullOrEmpty(name))
            {
                sharedConfig.Metadata.Name = name;
            }

            return sharedConfig;
        }
    }
}
