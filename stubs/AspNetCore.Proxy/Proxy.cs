// Stand-in for the AspNetCore.Proxy library, which is not served: only the members that GG's start
// (013 Program.cs) calls. A request is forwarded (method, headers, body) through the named HttpClient
// of IHttpClientFactory, and the answer (status, headers, body) is streamed back to the caller.
using AspNetCore.Proxy.Options;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace AspNetCore.Proxy
{
    public static class ProxyServiceCollectionExtensions
    {
        /// <summary>Registers what the proxy needs: the HttpClient factory.</summary>
        public static IServiceCollection AddProxies(this IServiceCollection services)
        {
            services.AddHttpClient();
            return services;
        }
    }

    public static class Basic
    {
        // Headers that belong to one connection and are not handed on.
        private static readonly HashSet<string> HopHeaders = new(StringComparer.OrdinalIgnoreCase)
        {
            "Host", "Connection", "Keep-Alive", "Transfer-Encoding", "Upgrade", "Proxy-Connection", "TE", "Trailer",
        };

        /// <summary>Forwards the request of <paramref name="context"/> to <paramref name="uri"/> and writes the answer to its response.</summary>
        public static async Task HttpProxyAsync(HttpContext context, string uri, HttpProxyOptions options)
        {
            var request = context.Request;
            var factory = context.RequestServices.GetRequiredService<IHttpClientFactory>();
            var client = factory.CreateClient(options?.HttpClientName ?? Microsoft.Extensions.Options.Options.DefaultName);

            using var message = new HttpRequestMessage(new HttpMethod(request.Method), new Uri(uri));
            if (request.ContentLength > 0 || request.Headers.ContainsKey("Transfer-Encoding"))
            {
                message.Content = new StreamContent(request.Body);
            }

            foreach (var header in request.Headers)
            {
                if (HopHeaders.Contains(header.Key))
                {
                    continue;
                }

                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value.ToArray()))
                {
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value.ToArray());
                }
            }

            using var answer = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, context.RequestAborted);

            var response = context.Response;
            response.StatusCode = (int)answer.StatusCode;
            foreach (var header in answer.Headers.Concat(answer.Content.Headers))
            {
                if (!HopHeaders.Contains(header.Key))
                {
                    response.Headers[header.Key] = header.Value.ToArray();
                }
            }

            await using var body = await answer.Content.ReadAsStreamAsync(context.RequestAborted);
            await body.CopyToAsync(response.Body, context.RequestAborted);
        }
    }
}

namespace AspNetCore.Proxy.Options
{
    /// <summary>How a request is proxied: the name of the HttpClient that sends it.</summary>
    public sealed class HttpProxyOptions
    {
        internal HttpProxyOptions(string httpClientName)
        {
            HttpClientName = httpClientName;
        }

        public string HttpClientName { get; }
    }

    public sealed class HttpProxyOptionsBuilder
    {
        private string _httpClientName;

        private HttpProxyOptionsBuilder()
        {
        }

        /// <summary>A new builder.</summary>
        public static HttpProxyOptionsBuilder Instance => new();

        public HttpProxyOptionsBuilder WithHttpClientName(string httpClientName)
        {
            _httpClientName = httpClientName;
            return this;
        }

        public HttpProxyOptions Build() => new(_httpClientName);
    }
}
