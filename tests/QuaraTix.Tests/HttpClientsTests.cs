/*
 * Tests named HTTP clients and certificate chain rules. A client registered for a self-signed
 * loopback HTTPS server fails until that certificate is added to the validation service, and it
 * then sends GG's bearer token. The chain validator is checked against self-signed and CA-issued
 * certificates under several chain statuses.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.HttpClients.RegisterServerCertificates;
using QuaraTix.Services.HttpClients.Repository;

namespace QuaraTix.Tests;

public class HttpClientsTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    [Fact]
    public async Task A_named_client_reaches_a_self_signed_server_only_once_its_certificate_is_pinned_and_sends_GGs_token()
    {
        using var certificate = LoopbackServer.Certificate("127.0.0.1");
        string? authorization = null;
        using var server = new LoopbackServer(app => app.MapGet("/user", (HttpRequest request) => authorization = request.Headers.Authorization), certificate);
        using var host = new EngineServices(gg);
        var clients = host.Get<IHttpClientRepository>();
        Assert.True(clients.Register("gg_like", server.Address, true));
        var client = clients.Resolve("gg_like");

        // Before pinning, the TLS handshake to the self-signed server must fail; the no-retry call
        // is used so that it fails at once.
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => client.GetAsyncWithoutRetry(new Uri("/user", UriKind.Relative)));
        // The certificate is added as PEM, and the next request must succeed with no change to the
        // client.
        host.Get<ICertificateValidationService>().AddCertificate(certificate.ExportCertificatePem());
        var response = await client.GetAsync(new Uri("/user", UriKind.Relative));

        Assert.True(response.IsSuccessStatusCode);
        Assert.Equal($"Bearer {gg.Token}", authorization);
        // The host also registers a "gg" client for the fixture, which answers /healthCheck.
        Assert.True((await clients.Resolve("gg").GetAsync(new Uri("/healthCheck", UriKind.Relative))).IsSuccessStatusCode);
    }

    [Fact]
    public void The_chain_rules_accept_no_error_and_an_untrusted_root_only_when_self_issued_and_refuse_the_rest()
    {
        using var selfSigned = LoopbackServer.Certificate("engine");
        using var authority = LoopbackServer.Certificate("authority");
        // This certificate is signed by authority, so it is not self-issued.
        using var issued = LoopbackServer.Certificate("issued", authority);
        var validator = new CertificateChainStatusValidator(new Logging.Logger(Serilog.Core.Logger.None));
        bool IsValid(X509ChainStatusFlags status, X509Certificate certificate)
        {
            var result = validator.GetChainStatusValidation(new X509ChainStatus { Status = status }, certificate);
            result.Log("checked");
            return result.IsValid;
        }

        Assert.True(IsValid(X509ChainStatusFlags.NoError, issued));
        Assert.True(IsValid(X509ChainStatusFlags.UntrustedRoot, selfSigned));
        // An untrusted root passes only for the self-signed certificate, not for one issued by a
        // different authority.
        Assert.False(IsValid(X509ChainStatusFlags.UntrustedRoot, issued));
        Assert.False(IsValid(X509ChainStatusFlags.NotTimeValid, selfSigned));
        Assert.False(IsValid(X509ChainStatusFlags.Revoked, selfSigned));
    }
}
