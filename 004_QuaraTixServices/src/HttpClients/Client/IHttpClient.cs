/*
 * Asynchronous POST, PUT and two GET variants take absolute Uris and return the raw
 * HttpResponseMessage, so callers read the status and content themselves.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuaraTix.Services.HttpClients.Client;

public interface IHttpClient
{
    Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent content);
    Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent content);
    Task<HttpResponseMessage> GetAsync(Uri requestUri);
    Task<HttpResponseMessage> GetAsyncWithoutRetry(Uri requestUri);
}
