/*
 * Posts launcher events as JSON to the server's analytics track endpoint through a named client
 * from the HTTP client factory. SendEventAsync rebuilds the endpoint on each call, drops the event
 * if no usable address results, then serializes and sends it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using AimTrainer.Launcher.Extensions;
using AimTrainer.Launcher.Utilities;
using AimTrainer.Launcher.WebRequest;

namespace AimTrainer.Launcher.Analytics
{
    public class AnalyticsService
    {
        public const string ClientName = "gg_signed";

        private readonly IHttpClientFactory _clientFactory;

        public AnalyticsService(IHttpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        private HttpClient GetClient()
        {
            return _clientFactory.CreateClient(ClientName);
        }

        private static Uri GetEndpoint()
        {
            // Yields null instead of throwing when the combined server address isn't a valid
            // absolute URI.
            return Uri.TryCreate(
                $"{AppUtility.GetServerEndpoint()}/analytics/track",
                UriKind.Absolute,
                out var endpoint) ? endpoint : null;
        }

        public async Task SendEventAsync<T>(T launcherEvent) where T : LauncherEvent
        {
            var endpoint = GetEndpoint();

            // A missing or malformed endpoint ends the call quietly, with nothing sent and no
            // exception, so the event is lost.
            if (endpoint is null || !endpoint.IsWellFormedOriginalString())
                return;

            var client = GetClient();

            var json = launcherEvent.ToJson();

            await client.PostJson(endpoint, json);
        }
    }
}
