/*
 * Tests the engine's configuration, analytics and registration services on EngineServices, against
 * the GGStandIns fixture that the class shares. The configuration test needs no GG. The analytics
 * test watches GG's output for the posted event. The registration test checks that GG reports
 * ready only after the engine's web server has registered, and that GG returns the audio engine's
 * address and certificate.
 */
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.ApplicationRegistration;
using Microsoft.Extensions.Configuration;

namespace QuaraTix.Tests;

/// <summary>
/// Analytics, ApplicationConfiguration and ApplicationRegistration, against the old GG stand-in.
/// </summary>
public class ApplicationServicesTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    [Fact]
    public void The_configuration_places_the_data_under_APP_DATA_PATH_and_reads_the_expected_version()
    {
        // No GG is passed, since the configuration is read locally.
        using var engine = new EngineServices();
        var configuration = engine.Get<IApplicationConfigurationService>();

        Assert.Equal(Path.Combine(engine.DataPath, "db"), configuration.DatabasePath);
        Assert.Equal(Path.Combine(engine.DataPath, "audio_samples"), configuration.AudioSamplePath);
        Assert.Equal(new Version(1, 5, 0), configuration.ExpectedSonarVersion);
        Assert.StartsWith("https://api-staging.", configuration.ConfigSharingEndpoint);
        // An empty configuration has no expected version, and reading it throws.
        Assert.Throws<InvalidOperationException>(() => new ApplicationConfigurationService(new ConfigurationBuilder().Build()).ExpectedSonarVersion);
    }

    [Fact]
    public void Track_posts_the_event_to_GG()
    {
        using var engine = new EngineServices(gg);

        engine.Get<IAnalyticsService>().Track(AnalyticsEvent.CreateMicMonitoringRecordDurationEvent(TimeSpan.FromSeconds(3)));

        // Waits until GG's output shows an analytics event with this text.
        gg.Output.WaitFor("analytics event", "Mic recording stopped");
    }

    [Fact]
    public async Task The_engine_registers_with_GG_says_it_is_ready_and_finds_the_audio_engine_there()
    {
        using var engine = new EngineServices(gg);
        var registration = engine.Get<IApplicationRegistrationService>();

        // Before registration GG does not take the ready signal. After RegisterWebServerWithGG
        // succeeds, it does.
        Assert.False(await registration.SendGGAppReady());
        Assert.True(await registration.RegisterWebServerWithGG("127.0.0.1:7001"));
        Assert.True(await registration.SendGGAppReady());
        Assert.True(await registration.IsEngineReady());
        var audioEngine = await registration.GetEngineConnectionInformationsAsync();
        Assert.StartsWith("127.0.0.1:", audioEngine.Metadata.EncryptedWebServerAddress);
        // The certificate comes back as PEM text.
        Assert.Contains("BEGIN CERTIFICATE", audioEngine.SecretMetadata.EncryptedWebServerAddressCertText);
    }
}
