using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace AimTrainer.Launcher.WebRequest
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// POSTs the JSON text as application/json. The response status is not checked.
        /// </summary>
        public static async Task PostJson(this HttpClient client, Uri uri, string json)
        {
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            using var response = await client.PostAsync(uri, content).ConfigureAwait(false);
        }
    }
}
